// Part of the plain stand-in for the game host so that the mod can run here: power, batteries, beacons, beds, doors and construction.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using Verse;

namespace RimWorld
{
	public class CompProperties_Power : CompProperties
	{
		public float basePowerConsumption;
		public bool shortCircuitInRain;
	}

	/// <summary>
	/// Every power comp of a map is on the map's one power net.
	/// </summary>
	public class CompPower : ThingComp
	{
		public const float WattsToWattDaysPerTick = 1.6666667E-05f;

		public CompProperties_Power Props => (CompProperties_Power)props;
		/// <summary>
		/// Every spawned comp gets its map's single net in this stub, unlike RimWorld, where a net
		/// is the group of buildings joined by conduits and a comp not connected to one has none.
		/// </summary>
		public PowerNet PowerNet => parent.Spawned ? parent.Map.powerNet : null;

		public override void PostSpawnSetup(bool respawningAfterLoad)
		{
			base.PostSpawnSetup(respawningAfterLoad);
			parent.Map.powerNet.Register(this);
		}

		public override void PostDeSpawn(Map map)
		{
			base.PostDeSpawn(map);
			map.powerNet.Deregister(this);
		}

		public override string CompInspectStringExtra()
		{
			if (PowerNet == null)
			{
				return "PowerNotConnected".Translate();
			}
			return "PowerConnectedRateStored".Translate((PowerNet.CurrentEnergyGainRate() / WattsToWattDaysPerTick).ToString("F0"), PowerNet.CurrentStoredEnergy().ToString("F0"));
		}
	}

	public class CompPowerTrader : CompPower
	{
		/// <summary>
		/// Power stays on unless something sets it off in this stub, while in RimWorld the net
		/// switches a trader off when produced and stored energy can't cover demand.
		/// </summary>
		public bool PowerOn { get; set; } = true;

		public float PowerOutput => PowerOn ? -Props.basePowerConsumption : 0f;
	}

	public class CompProperties_Battery : CompProperties_Power
	{
		public float storedEnergyMax = 1000f;
		public float efficiency = 0.5f;

		public CompProperties_Battery()
		{
			compClass = typeof(CompPowerBattery);
		}
	}

	/// <summary>
	/// Stores energy with its efficiency and loses 5 W to self-discharge.
	/// </summary>
	public class CompPowerBattery : CompPower
	{
		private float storedEnergy;

		public new CompProperties_Battery Props => (CompProperties_Battery)props;
		public float StoredEnergy => storedEnergy;

		public void AddEnergy(float amount) => storedEnergy = Mathf.Min(storedEnergy + amount * Props.efficiency, Props.storedEnergyMax);

		public void DrawPower(float amount) => storedEnergy = Mathf.Max(0f, storedEnergy - amount);

		public void SetStoredEnergyPct(float pct) => storedEnergy = Props.storedEnergyMax * Mathf.Clamp01(pct);

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void CompTick()
		{
			base.CompTick();
			DrawPower(Mathf.Min(5f * WattsToWattDaysPerTick, storedEnergy));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override string CompInspectStringExtra()
		{
			string text = "PowerBatteryStored".Translate() + ": " + storedEnergy.ToString("F0") + " / " + Props.storedEnergyMax.ToString("F0") + " Wd";
			text += "\n" + "PowerBatteryEfficiency".Translate() + ": " + (Props.efficiency * 100f).ToString("F0") + "%";
			if (storedEnergy > 0f)
			{
				text += "\n" + "SelfDischarging".Translate() + ": " + 5f.ToString("F0") + " W";
			}
			return text + "\n" + base.CompInspectStringExtra();
		}
	}

	public class PowerNet
	{
		public List<CompPower> transmitters = new List<CompPower>();
		public List<CompPowerTrader> powerComps = new List<CompPowerTrader>();
		public List<CompPowerBattery> batteryComps = new List<CompPowerBattery>();

		public void Register(CompPower comp)
		{
			transmitters.Add(comp);
			if (comp is CompPowerTrader trader)
			{
				powerComps.Add(trader);
			}
			if (comp is CompPowerBattery battery)
			{
				batteryComps.Add(battery);
			}
		}

		public void Deregister(CompPower comp)
		{
			transmitters.Remove(comp);
			powerComps.Remove(comp as CompPowerTrader);
			batteryComps.Remove(comp as CompPowerBattery);
		}

		public float CurrentEnergyGainRate() => powerComps.Sum(c => c.PowerOutput) * CompPower.WattsToWattDaysPerTick;

		public float CurrentStoredEnergy() => batteryComps.Sum(b => b.StoredEnergy);
	}

	public static class ShortCircuitUtility
	{
		/// <summary>
		/// Every battery on the culprit's net is discharged; with nothing to discharge a fire starts. A letter tells it.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void DoShortCircuit(Building culprit)
		{
			float total = 0f;
			foreach (CompPowerBattery battery in culprit.PowerComp.PowerNet.batteryComps)
			{
				total += battery.StoredEnergy;
				battery.DrawPower(battery.StoredEnergy);
			}
			string text;
			// Discharged energy only brings a letter in this stub, while RimWorld also sets off a
			// flame explosion whose size grows with the energy discharged.
			if (total > 0f)
			{
				text = "ShortCircuit".Translate(culprit.Label) + "\n\n" + "ShortCircuitDischargedEnergy".Translate(total.ToString("F0"));
			}
			else
			{
				GenSpawn.Spawn(ThingDefOf.Fire, culprit.Position, culprit.Map);
				text = "ShortCircuitStartedFire".Translate(culprit.Label);
			}
			Find.LetterStack.ReceiveLetter("LetterLabelShortCircuit".Translate(), text, LetterDefOf.NegativeEvent, new TargetInfo(culprit.Position, culprit.Map));
		}

		/// <summary>
		/// A powered device that shorts in rain, or a battery holding over 100 Wd, short-circuits.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void TryShortCircuitInRain(Thing thing)
		{
			CompPowerTrader trader = thing.TryGetComp<CompPowerTrader>();
			CompPowerBattery battery = thing.TryGetComp<CompPowerBattery>();
			if ((trader != null && trader.PowerOn && trader.Props.shortCircuitInRain) || (battery != null && battery.StoredEnergy > 100f))
			{
				Messages.Message("ShortCircuitRain".Translate(thing.Label, thing), new TargetInfo(thing.Position, thing.Map), MessageTypeDefOf.NegativeEvent);
				DoShortCircuit((Building)thing);
			}
		}
	}

	public class Alert_NeedBatteries
	{
		public bool Active => Find.Maps.Any(NeedBatteries);

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool NeedBatteries(Map map)
		{
			List<Building> buildings = map.listerBuildings.allBuildingsColonist;
			// Any map counts here and a geothermal or watermill generator doesn't silence the
			// alert, unlike RimWorld, which checks only player home maps and raises no alert while
			// either generator stands.
			return buildings.Any(b => b.def == ThingDefOf.SolarGenerator || b.def == ThingDefOf.WindTurbine) && !buildings.Any(b => b is Building_Battery);
		}
	}

	public class Building_Battery : Building
	{
	}

	public class Building_Bed : Building
	{
	}

	public class Building_Door : Building
	{
		public bool Open;
	}

	public class CompFlickable : ThingComp
	{
		public bool SwitchIsOn { get; set; } = true;
	}

	public class CompProperties_Refuelable : CompProperties
	{
		public float fuelCapacity = 1f;

		public CompProperties_Refuelable()
		{
			compClass = typeof(CompRefuelable);
		}
	}

	public class CompRefuelable : ThingComp
	{
		private float fuel;

		public bool HasFuel => fuel > 0f;

		public void Refuel(float amount) => fuel = Mathf.Min(fuel + amount, ((CompProperties_Refuelable)props).fuelCapacity);
	}

	public class CompBreakdownable : ThingComp
	{
		public bool BrokenDown;

		public void DoBreakdown()
		{
			BrokenDown = true;
			parent.BroadcastCompSignal("Breakdown");
		}
	}

	public static class BreakdownableUtility
	{
		public static bool IsBrokenDown(this Thing t) => t.TryGetComp<CompBreakdownable>()?.BrokenDown ?? false;
	}

	/// <summary>
	/// Trades with the passable cells within 7.9 of itself; built by the player, it makes a matching stockpile.
	/// </summary>
	public class Building_OrbitalTradeBeacon : Building
	{
		private static List<IntVec3> tradeableCells = new List<IntVec3>();

		public List<IntVec3> TradeableCells => TradeableCellsAround(Position, Map);

		public override void SpawnSetup(Map map, bool respawningAfterLoad)
		{
			base.SpawnSetup(map, respawningAfterLoad);
			if (!respawningAfterLoad && Faction == Faction.OfPlayer)
			{
				MakeMatchingStockpile();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void MakeMatchingStockpile()
		{
			Zone_Stockpile zone = new Zone_Stockpile();
			zone.cells.AddRange(TradeableCells);
			Map.zoneManager.RegisterZone(zone);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static List<IntVec3> TradeableCellsAround(IntVec3 pos, Map map)
		{
			tradeableCells.Clear();
			tradeableCells.AddRange(GenRadial.RadialCellsAround(pos, 7.9f, true).Where(c => c.InBounds(map) && !c.Impassable(map)));
			return tradeableCells;
		}
	}

	public static class RestUtility
	{
		/// <summary>
		/// Any LayDown job counts as asleep in this stub, whereas RimWorld asks whether the current
		/// job driver is asleep, so a pawn lying awake in bed is awake there.
		/// </summary>
		public static bool Awake(this Pawn p) => p.CurJobDef != JobDefOf.LayDown;

		public static Building_Bed CurrentBed(this Pawn p) => p.Spawned && p.jobs.posture == PawnPosture.LayingInBed ? p.Position.GetThingList(p.Map).OfType<Building_Bed>().FirstOrDefault() : null;
	}

	public static class GenConstruct
	{
		/// <summary>
		/// The cell must be on the map and free of the same thing, and every place worker of the def must accept it.
		/// </summary>
		public static AcceptanceReport CanPlaceBlueprintAt(BuildableDef entDef, IntVec3 center, Rot4 rot, Map map, bool godMode = false, Thing thingToIgnore = null, Thing thing = null, ThingDef stuffDef = null)
		{
			// Only the centre cell is checked in this stub, whereas RimWorld checks every cell of
			// the def's footprint, including terrain affordance and blocking buildings.
			if (!center.InBounds(map))
			{
				return "OutOfBounds".Translate();
			}
			if (center.GetThingList(map).Any(t => t != thingToIgnore && (t.def == entDef || (t is Blueprint_Build b && b.thingToBuild == entDef))))
			{
				return "IdenticalThingExists".Translate();
			}
			foreach (PlaceWorker worker in entDef.PlaceWorkers)
			{
				AcceptanceReport report = worker.AllowsPlacing(entDef, center, rot, map, thingToIgnore, thing);
				if (!report.Accepted)
				{
					return report;
				}
			}
			return true;
		}

		public static Blueprint_Build PlaceBlueprintForBuild(BuildableDef sourceDef, IntVec3 center, Map map, Rot4 rotation, Faction faction, ThingDef stuff)
		{
			Blueprint_Build blueprint = (Blueprint_Build)ThingMaker.MakeThing(((ThingDef)sourceDef).blueprintDef, stuff);
			blueprint.thingToBuild = (ThingDef)sourceDef;
			blueprint.SetFactionDirect(faction);
			GenSpawn.Spawn(blueprint, center, map, rotation);
			return blueprint;
		}
	}

	public class Designator_Slaughter
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public AcceptanceReport CanDesignateThing(Thing t) => t is Pawn pawn && pawn.RaceProps.Animal && pawn.Faction == Faction.OfPlayer && !pawn.Dead;
	}
}

namespace Verse
{
	public class PlaceWorker
	{
		public virtual AcceptanceReport AllowsPlacing(BuildableDef checkingDef, IntVec3 loc, Rot4 rot, Map map, Thing thingToIgnore = null, Thing thing = null) => true;

		public virtual void DrawGhost(ThingDef def, IntVec3 center, Rot4 rot, Color ghostCol, Thing thing = null)
		{
		}
	}
}
