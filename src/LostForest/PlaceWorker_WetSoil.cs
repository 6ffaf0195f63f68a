/*
 * Permits placement on heavy-capable terrain with fertility from 1.0 up to but not including 1.4,
 * and only if some cell returned by LF_TerrainUtility.GetRectCells(loc, map, 4) has a
 * shallow-water or moving-fluid affordance.
 */
using RimWorld;
using System.Collections.Generic;
using System.Linq;
using Verse;

namespace LostForest
{
    public class PlaceWorker_WetSoil : PlaceWorker
    {
        public override AcceptanceReport AllowsPlacing(
            BuildableDef checkingDef,
            IntVec3 loc,
            Rot4 rot,
            Map map,
            Thing thingToIgnore = null,
            Thing thing = null
        )
        {
            var terr = loc.GetTerrain(map);

            // Example: 1.0 passes, 1.4 fails here, since terrain at 1.4 falls in the wet rich soil
            // band.
            bool CheckCurrentPosition = terr.fertility >= 1.0f
                && terr.fertility < 1.4f
                && terr.affordances.Any(x => x == TerrainAffordanceDefOf.Heavy);

            // Failing here skips the area scan, so CheckCurrentPosition is always true in the
            // final test.
            if (!CheckCurrentPosition) return false;

            IEnumerable<IntVec3> Area = LF_TerrainUtility.GetRectCells(loc, map, 4);

            // Any stops at the first cell with either water affordance.
            bool PlacementCheck = Area.Any(c =>
                c.GetTerrain(map).affordances.Any(x =>
                    x == LFTerrainAffordanceDefOf.ShallowWater ||
                    x == TerrainAffordanceDefOf.MovingFluid
                )
            );

            if (CheckCurrentPosition && PlacementCheck)
            {
                return true;
            }
            else
            {
                //보습토는 얕은물 또는 흐르는물 근처에만 가능합니다
                return false;
            }
        }
    }
}
