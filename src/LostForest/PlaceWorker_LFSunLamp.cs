/*
 * Allows placement on any cell that is not impassable; nothing else about the cell is checked, and
 * rejection carries no reason text.
 */
using RimWorld;
using Verse;

namespace LostForest
{
    public class PlaceWorker_LFSunLamp : PlaceWorker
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
            bool Checked = !loc.Impassable(map);

            return Checked;
        }
    }
}
