/*
 * Binds a single thought def by name through RimWorld's [DefOf] mechanism.
 */
using RimWorld;
using Verse;

namespace LostForest
{
    [DefOf]
    public static class LFThoughtDefOf
    {
        public static ThoughtDef LF_Thought_PartyBroken;
    }
}
