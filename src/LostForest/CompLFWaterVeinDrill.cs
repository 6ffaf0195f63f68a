/*
 * A water vein drill. Each tick of drilling adds the driller's mining speed to the work done, which is saved. Once
 * the work reaches the props' amount, the drill's cell becomes the props' spring terrain, the drill is removed and
 * the new spring gets its object. A colonist is sent to drill through the drill's float menu option.
 */
using System.Collections.Generic;
using RimWorld;
using Verse;
using Verse.AI;

namespace LostForest
{
	public class CompProperties_LFWaterVeinDrill : CompProperties
	{
		public float workAmount = 1000f;

		public TerrainDef springTerrain;

		public CompProperties_LFWaterVeinDrill()
		{
			this.compClass = typeof(CompLFWaterVeinDrill);
		}
	}

	public class CompLFWaterVeinDrill : ThingComp
	{
		private float workDone;

		public CompProperties_LFWaterVeinDrill Props
		{
			get
			{
				return (CompProperties_LFWaterVeinDrill)this.props;
			}
		}

		public override void PostExposeData()
		{
			base.PostExposeData();
			Scribe_Values.Look<float>(ref this.workDone, "workDone", 0f, false);
		}

		/// <summary>
		/// The drill works while it stands on a map, has power if it needs any, and has work left.
		/// </summary>
		public bool CanDrillNow()
		{
			CompPowerTrader compPowerTrader = this.parent.GetComp<CompPowerTrader>();
			return this.parent.Spawned && (compPowerTrader == null || compPowerTrader.PowerOn) && this.workDone < this.Props.workAmount;
		}

		/// <summary>
		/// The option to drill for the selected colonist, disabled with the reason while it can't be taken.
		/// </summary>
		public override IEnumerable<FloatMenuOption> CompFloatMenuOptions(Pawn selPawn)
		{
			string label = "txt_LFDrillWaterVein".Translate();
			if (!this.CanDrillNow())
			{
				yield return new FloatMenuOption(label + " (" + "NoPower".Translate() + ")", null);
			}
			else if (!selPawn.CanReach(this.parent, PathEndMode.InteractionCell, Danger.Deadly))
			{
				yield return new FloatMenuOption(label + " (" + "NoPath".Translate() + ")", null);
			}
			else if (!selPawn.CanReserve(this.parent))
			{
				yield return new FloatMenuOption(label + " (" + "Reserved".Translate() + ")", null);
			}
			else
			{
				yield return new FloatMenuOption(label, delegate
				{
					selPawn.jobs.StartJob(new Job(LFJobDefOf.LFJob_WaterVeinDrill, this.parent), JobCondition.InterruptForced, null, false, true);
				});
			}
		}

		public void DrillWorkDone(Pawn driller)
		{
			this.workDone += driller.GetStatValue(StatDefOf.MiningSpeed);
			if (this.workDone >= this.Props.workAmount)
			{
				IntVec3 position = this.parent.Position;
				Map map = this.parent.Map;
				map.terrainGrid.SetTerrain(position, this.Props.springTerrain);
				this.parent.Destroy();
				LF_TerrainUtility.SpecificSpawnCheck(map);
			}
		}
	}
}
