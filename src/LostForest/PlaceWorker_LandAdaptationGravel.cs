/*
 * Permits placement only where the current terrain is not already gravel and has the heavy
 * affordance.
 */
using RimWorld;
using System.Linq;
using Verse;

namespace LostForest
{
    public class PlaceWorker_LandAdaptationGravel : PlaceWorker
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

            // Both tests must hold: non-gravel terrain without Heavy is rejected too.
            bool CheckCurrentPosition = terr != TerrainDefOf.Gravel
                && terr.affordances.Any(x => x == TerrainAffordanceDefOf.Heavy);

            if (CheckCurrentPosition)
            {
                return true;
            }
            else
            {
                // Returning false rejects silently, with no reason shown to the player.
                return false;
            }
        }
    }
}
