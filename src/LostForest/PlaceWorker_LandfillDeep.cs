/*
 * Allows placement only on deep water or deep ocean water terrain. Every other terrain is refused,
 * and impassability is not checked.
 */
using RimWorld;
using Verse;

namespace LostForest {

	public class PlaceWorker_LandfillDeep : PlaceWorker {

		public override AcceptanceReport AllowsPlacing(BuildableDef checkingDef, IntVec3 loc, Rot4 rot, Map map, Thing thingToIgnore = null, Thing thing = null) {
			var terrainDef = loc.GetTerrain(map);
			var isDeep=(terrainDef == TerrainDefOf.WaterDeep ||
					  terrainDef == TerrainDefOf.WaterOceanDeep);

			if (isDeep) {
				return true;
			}
			return false;
		}
	}
}
