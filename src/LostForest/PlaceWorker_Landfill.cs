/*
 * Allows landfill only on a passable cell whose terrain lacks the heavy affordance and supports
 * light building or is bridgeable. Terrain that can already bear heavy buildings is refused.
 */
using Verse;
using RimWorld;
using System.Linq;

namespace LostForest {
	public class PlaceWorker_Landfill : PlaceWorker
	{
    public override AcceptanceReport AllowsPlacing(BuildableDef checkingDef, IntVec3 loc, Rot4 rot, Map map, Thing thingToIgnore = null, Thing thing = null) {
			var affordances = loc.GetTerrain(map).affordances;

			if(!affordances.Any((TerrainAffordanceDef x) => x == TerrainAffordanceDefOf.Heavy) &&
				affordances.Any((TerrainAffordanceDef x) => x == TerrainAffordanceDefOf.Light || x == LFTerrainAffordanceDefOf.Bridgeable) &&
				!loc.Impassable(map)
			   ) {
				return true;
			}
			return false;
		}
	}
}
