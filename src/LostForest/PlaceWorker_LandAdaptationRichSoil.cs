/*
 * Permits placement on terrain that is not already rich soil, has fertility of at least 1.0 and
 * has the heavy affordance.
 */
using RimWorld;
using System.Linq;
using Verse;

namespace LostForest
{
    public class PlaceWorker_LandAdaptationRichSoil : PlaceWorker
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

            // 이미 비옥토면 불가능 처리
            if (terr == LFDefOf.SoilRich)
            {
                // This rejection carries no reason text, unlike the failed fertility or affordance
                // check below.
                return false;
            }

            // Example: fertility 1.0 passes and 0.7 fails; the terrain must also list Heavy among
            // its affordances.
            bool CheckCurrentPosition = terr.fertility >= 1.0f
                && terr.affordances.Any(x => x == TerrainAffordanceDefOf.Heavy);

            if (CheckCurrentPosition)
            {
                return true;
            }
            else
            {
                // 비옥한 토양은 비옥토량이 1.0 이상이고 중부하가 가능한 토양에서만 가능합니다
                return "NeedHeavyAnd1OverFertility".Translate();
            }
        }
    }
}
