/*
 * Per-map component whose tick tests for every 1024th game tick.
 */
using RimWorld;
using RimWorld.Planet;
using Verse;

namespace LostForest
{
	public class LF_MapManager : MapComponent
	{
		public LF_MapManager(Map map) : base(map)
		{
		}

		public override void MapComponentTick()
		{
			if (Find.TickManager.TicksGame % 1024 == 0)
			{
			}
		}
	}
}
