/*
 * Binds two quest incident defs by field name through [DefOf].
 */
using RimWorld;

namespace LostForest
{
    [DefOf]
    public static class LFIncidentDefOf
    {
        public static IncidentDef Quest_LFFindOutSurvivor;
        public static IncidentDef Quest_LFGaitOfAncientOne;
    }
}
