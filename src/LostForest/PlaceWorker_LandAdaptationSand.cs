/*
 * Permits placement only where the current terrain is not already sand and has the heavy
 * affordance.
 */
using RimWorld;
using System.Linq;
using Verse;

namespace LostForest
{
    public class PlaceWorker_LandAdaptationSand : PlaceWorker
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

            // Both tests must hold, so sand, or any terrain lacking Heavy, is rejected.
            bool CheckCurrentPosition = terr != TerrainDefOf.Sand
                && terr.affordances.Any(x => x == TerrainAffordanceDefOf.Heavy);

            if (CheckCurrentPosition)
            {
                // Rejection below returns false, so no reason text reaches the player.
                return true;
            }
            else
            {
                // 모래땅은 중부하 가능한 지형에만 건설 가능
                return false;
            }
        }
    }
}
