/*
 * Binds site part defs whose names parallel the quest incidents in LFIncidentDefOf.
 */
using RimWorld;

namespace LostForest
{
    [DefOf]
    public static class LFSitePartDefOf
    {
        public static SitePartDef FindOutSurvivor;
        public static SitePartDef GaitOfAncientOne;
    }
}
