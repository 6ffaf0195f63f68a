/*
 * Harmony patches that soften three vanilla incidents when the mod's buildings are present. A
 * postfix on the infestation cell scorer sets a cell's score to zero inside the special display
 * radius of the holy sapling, the stella, or a powered sun lamp. Two prefixes on short-circuit
 * handling skip the vanilla method when a preventor sits on the culprit's power net and send a
 * letter instead. The direct short circuit may drain ordinary batteries and pass that energy to
 * the alchemic battery. The rain short circuit is stopped only by the alchemy core.
 */
using HarmonyLib;
using LostForest;
using RimWorld;
using System.Collections.Generic;
using UnityEngine;
using Verse;

namespace LF_HarmonyPatche
{
	[HarmonyPatch(typeof(InfestationCellFinder))]
	[HarmonyPatch("GetScoreAt")]
	class LFHarmony_InfestationPreventorPatch
	{
		private static void Postfix(IntVec3 cell, Map map, ref float __result)
		{
			// A zero score already rules the cell out, so the building scans are skipped.
			if (__result != 0f)
			{
				List<Thing> things = map.listerThings.ThingsOfDef(LFDefOf.LF_HolyWoodSapling);
				float radius = LFDefOf.LF_HolyWoodSapling.specialDisplayRadius;
				// One building in range is enough: the first match sets zero and returns.
				for (int i = 0; i < things.Count; i++)
				{
					if (cell.InHorDistOf(things[i].Position, radius))
					{
						__result = 0f;
						return;
					}
				}
				List<Thing> things2 = map.listerThings.ThingsOfDef(LFDefOf.LF_AtzldoirStella);
				float radius2 = LFDefOf.LF_AtzldoirStella.specialDisplayRadius;
				for (int i = 0; i < things2.Count; i++)
				{
					if (cell.InHorDistOf(things2[i].Position, radius2))
					{
						__result = 0f;
						return;
					}
				}
				List<Thing> things3 = map.listerThings.ThingsOfDef(LFDefOf.LF_DaliusSunLamp);
				float radius3 = LFDefOf.LF_DaliusSunLamp.specialDisplayRadius;
				for (int i = 0; i < things3.Count; i++)
				{
					// The lamp protects only while its power is on; the other two protect
					// unconditionally.
					if (cell.InHorDistOf(things3[i].Position, radius3) && things3[i].TryGetComp<CompPowerTrader>().PowerOn)
					{
						__result = 0f;
						return;
					}
				}
			}
		}
	}

	[HarmonyPatch(typeof(ShortCircuitUtility))]
	[HarmonyPatch("DoShortCircuit")]
	class LFHarmony_ShortCircuitPreventorPatch1
	{
		/// <summary>
		/// Returning false skips vanilla DoShortCircuit entirely, so none of its explosion or fire
		/// logic runs once a preventor is found.
		/// </summary>
		private static bool Prefix(Building culprit)
		{
			Map map = culprit.Map;
			PowerNet powerNet = culprit.PowerComp.PowerNet;
			bool preventorFound = false;
			string SCPreventorLabel = null;
			CompPowerBattery compPowerBattery = null;
			CompPower compPower = null;
			float dischargeRate = 1f;
			float bypassEffect = 0.5f;
			// The alchemic battery wins over the core, so when both are present compPower stays
			// null and the battery is used as the preventor.
			if (powerNet.batteryComps.Any((CompPowerBattery x) => x.parent.def == LFDefOf.LF_AlchemicBattery))
			{
				compPowerBattery = powerNet.batteryComps.Find((CompPowerBattery x) => x.parent.def == LFDefOf.LF_AlchemicBattery);
				preventorFound = true;
				SCPreventorLabel = compPowerBattery.parent.def.label;
			}
			else if (powerNet.transmitters.Any((CompPower x) => x.parent.def == LFDefOf.LF_AlchemyCore))
			{
				compPower = powerNet.transmitters.Find((CompPower x) => x.parent.def == LFDefOf.LF_AlchemyCore);
				preventorFound = true;
				SCPreventorLabel = compPower.parent.def.label;
			}
			if (preventorFound)
			{
				float powerLeak = 0f;
				float radius = 0f;
				bool chainReaction = false;
				// Energy is drained only if some battery on the net holds more than 20 Wd.
				// Otherwise chainReaction is set, and here that only picks the "started fire"
				// wording of the letter.
				if (powerNet.batteryComps.Any((CompPowerBattery x) => x.StoredEnergy > 20f))
				{
					powerLeak = 0f;
					if (powerNet.transmitters.Any((CompPower x) => x.parent.def == LFDefOf.LF_AlchemyCore))
					{
						// With bypassEffect 0.5, the rate falls from 1 to 0.5, so ordinary
						// batteries lose half their charge rather than all of it.
						dischargeRate = Mathf.Clamp01(dischargeRate - bypassEffect);
					}
					for (int i = 0; i < powerNet.batteryComps.Count; i++)
					{
						CompPowerBattery battery = powerNet.batteryComps[i];
						if (battery.parent.def != LFDefOf.LF_AlchemicBattery)
						{
							// Alchemic batteries are excluded, so they neither lose charge nor add
							// to the leak. Example: batteries at 400 and 100 Wd with a rate of 0.5
							// leak 200 + 50 = 250.
							powerLeak += battery.StoredEnergy * dischargeRate;
							battery.DrawPower(battery.StoredEnergy * dischargeRate);
						}
					}
					// Radius only selects the "large" (>5) and "huge" (>8) lines. sqrt(250)·0.05 ≈
					// 0.79 clamps up to 1.5; passing 5 needs a leak above 10000 Wd, and passing 8
					// needs one above 25600.
					radius = Mathf.Sqrt(powerLeak) * 0.05f;
					radius = Mathf.Clamp(radius, 1.5f, 14.9f);
					if (compPowerBattery != null)
					{
						// The whole leak goes into the alchemic battery found above. When only the
						// core was found, this is null and the drained energy is simply gone.
						compPowerBattery.AddEnergy(powerLeak);
					}
				}
				else
				{
					chainReaction = true;
				}
				string artOrLabel;
				if (culprit.def == ThingDefOf.PowerConduit)
				{
					artOrLabel = "AnElectricalConduit".Translate();
				}
				else
				{
					artOrLabel = Find.ActiveLanguageWorker.WithIndefiniteArticlePostProcessed(culprit.Label);
				}
				System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
				if (chainReaction)
				{
					stringBuilder.Append("ShortCircuitStartedFire".Translate(artOrLabel));
				}
				else
				{
					stringBuilder.Append("ShortCircuit".Translate(artOrLabel));
				}
				if (powerLeak > 0f)
				{
					stringBuilder.AppendLine();
					stringBuilder.AppendLine();
					stringBuilder.Append("ShortCircuitDischargedEnergy".Translate(powerLeak.ToString("F0")));
				}
				if (radius > 5f)
				{
					stringBuilder.AppendLine();
					stringBuilder.AppendLine();
					stringBuilder.Append("ShortCircuitWasLarge".Translate());
				}
				if (radius > 8f)
				{
					stringBuilder.AppendLine();
					stringBuilder.AppendLine();
					stringBuilder.Append("ShortCircuitWasHuge".Translate());
				}
				stringBuilder.AppendLine();
				stringBuilder.AppendLine();
				stringBuilder.Append("ShortCircuitWasPrevented".Translate(SCPreventorLabel));
				// The core's reduction note appears only when energy actually leaked at a reduced
				// rate.
				if (powerLeak > 0f && dischargeRate < 1f)
				{
					stringBuilder.AppendLine();
					stringBuilder.Append("SCPEffectReductionBatteryPowerLossOnLeakage".Translate(LFDefOf.LF_AlchemyCore.label, (bypassEffect * 100f).ToString("F0")));
				}
				if (powerLeak > 0f && compPowerBattery != null)
				{
					stringBuilder.AppendLine();
					stringBuilder.Append("SCPEffectAbsorptionAllLeakedEnergy".Translate(LFDefOf.LF_AlchemicBattery.label, powerLeak.ToString("F0")));
				}
				Find.LetterStack.ReceiveLetter("LetterLabelShortCircuit".Translate(), stringBuilder.ToString(), LetterDefOf.NegativeEvent, new TargetInfo(culprit.Position, map, false), null);
				return false;
			}
			return true;
		}
	}

	[HarmonyPatch(typeof(ShortCircuitUtility))]
	[HarmonyPatch("TryShortCircuitInRain")]
	class LFHarmony_ShortCircuitPreventorPatch2
	{
		private static bool Prefix(Thing thing)
		{
			// A battery with more than 100 Wd stored also triggers prevention, alongside a powered
			// rain-sensitive consumer. The alchemic battery alone does not stop rain short
			// circuits.
			Building building = (Building)thing;
			PowerNet powerNet = building.PowerComp.PowerNet;
			CompPower compPower = null;
			if (powerNet.transmitters.Any((CompPower x) => x.parent.def == LFDefOf.LF_AlchemyCore))
			{
				CompPowerTrader comp1 = thing.TryGetComp<CompPowerTrader>();
				if ((comp1 != null && comp1.PowerOn && comp1.Props.shortCircuitInRain) || thing.TryGetComp<CompPowerBattery>() != null && thing.TryGetComp<CompPowerBattery>().StoredEnergy > 100f)
				{
					compPower = powerNet.transmitters.Find((CompPower x) => x.parent.def == LFDefOf.LF_AlchemyCore);
					string bypassLabel = "ShortCircuitRain".Translate(thing.Label, thing)
						+ "\n" + "ShortCircuitRainWasPrevented".Translate(compPower.parent.def.label);
					TargetInfo bypassTarget = new TargetInfo(thing.Position, thing.Map, false);
					// Player-owned things get a letter; all others get only a neutral message.
					if (thing.Faction == Faction.OfPlayer)
					{
						Find.LetterStack.ReceiveLetter("LetterLabelShortCircuit".Translate(), bypassLabel, LetterDefOf.NegativeEvent, bypassTarget, null);
					}
					else
					{
						Messages.Message(bypassLabel, bypassTarget, MessageTypeDefOf.NeutralEvent, true);
					}
					return false;
				}
			}
			return true;
		}
	}
}
