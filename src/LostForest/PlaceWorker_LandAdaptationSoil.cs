/*
 * Permits placement only where the current terrain is not already soil and has the heavy
 * affordance.
 */
using RimWorld;
using System.Linq;
using Verse;

namespace LostForest
{
    public class PlaceWorker_LandAdaptationSoil : PlaceWorker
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

            // Both tests must hold, so soil, or any terrain lacking Heavy, is rejected.
            bool CheckCurrentPosition = terr != TerrainDefOf.Soil
                && terr.affordances.Any(x => x == TerrainAffordanceDefOf.Heavy);

            if (CheckCurrentPosition)
            {
                // Rejection below returns false, so no reason text reaches the player.
                return true;
            }
            else
            {
                // 개척지 토양은 중부하 가능 지형에만 가능합니다
                return false;
            }
        }
    }
}
