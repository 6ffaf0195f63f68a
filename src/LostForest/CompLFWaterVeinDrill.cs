/*
 * A water vein drill. Each tick of drilling adds the driller's mining speed to the work done, which is saved. Once
 * the work reaches the props' amount, the drill's cell becomes the props' spring terrain, the drill is removed and
 * the new spring gets its object.
 */
using RimWorld;
using Verse;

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
