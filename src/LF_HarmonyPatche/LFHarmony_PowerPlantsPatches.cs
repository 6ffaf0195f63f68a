/*
 * Turns the alchemic battery into a store with no self-discharge and adjusts the battery alert.
 * The tick prefix skips the vanilla battery tick for that def, and the inspect prefix builds its
 * own text showing 0 W self-discharge. The alert postfix can only clear a raised alert: it keeps
 * the alert only when solar or wind generation exists and no battery, alchemic battery, geothermal
 * or watermill generator does.
 */
using HarmonyLib;
using LostForest;
using RimWorld;
using System.Collections.Generic;
using UnityEngine;
using Verse;

namespace LF_HarmonyPatche
{
	[HarmonyPatch(typeof(CompPowerBattery))]
	[HarmonyPatch("CompTick")]
	class LFHarmony_CompPowerBatteryPatch1
	{
		private static bool Prefix(CompPowerBattery __instance)
		{
			if (__instance.parent.def == LFDefOf.LF_AlchemicBattery)
			{
				// The whole vanilla tick is skipped for this def, so nothing it does per tick
				// runs.
				return false;
			}
			return true;
		}
	}

	[HarmonyPatch(typeof(CompPowerBattery))]
	[HarmonyPatch("CompInspectStringExtra")]
	class LFHarmony_CompPowerBatteryPatch2
	{
		private static bool Prefix(CompPowerBattery __instance, ref string __result)
		{
			if (__instance.parent.def == LFDefOf.LF_AlchemicBattery)
			{
				CompProperties_Battery props = __instance.Props;
				string text = "PowerBatteryStored".Translate() + ": " + __instance.StoredEnergy.ToString("F0") + " / " + props.storedEnergyMax.ToString("F0") + " Wd";
				text += "\n" + "PowerBatteryEfficiency".Translate() + ": " + (props.efficiency * 100f).ToString("F0") + "%";
				if (__instance.StoredEnergy > 0f)
				{
					text += "\n" + "SelfDischarging".Translate() + ": " + 0f.ToString("F0") + " W";
				}
				if (__instance.PowerNet == null)
				{
					text = text + "\n" + "PowerNotConnected".Translate();
				}
				else
				{
					// The per-tick gain rate is divided by WattsToWattDaysPerTick to convert it
					// back to watts.
					text += "\n" + "PowerConnectedRateStored".Translate(
						(__instance.PowerNet.CurrentEnergyGainRate() / CompPower.WattsToWattDaysPerTick).ToString("F0"),
						__instance.PowerNet.CurrentStoredEnergy().ToString("F0"));
				}
				__result = text;
				return false;
			}
			return true;
		}
	}

    [HarmonyPatch(typeof(Alert_NeedBatteries))]
    [HarmonyPatch("NeedBatteries")]
    class LFHarmony_Alert_NeedBatteriesPatch
    {
        private static void Postfix(Map map, ref bool __result)
        {
            // An alert that is already off stays off; only a raised one is recomputed.
            if (__result)
            {
                List<Building> buildings = map.listerBuildings.allBuildingsColonist;
                __result = buildings.Any((Building x) => x.def == ThingDefOf.SolarGenerator || x.def == ThingDefOf.WindTurbine)
                           && !buildings.Any((Building x) => x is Building_Battery || x is Building_AlchemicBattery || 
                                                          x.def == ThingDefOf.GeothermalGenerator || x.def == ThingDefOf.WatermillGenerator);
            }
        }
    }
}
