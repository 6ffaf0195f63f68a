/*
 * Binds two research project defs by name; neither carries an LF prefix.
 */
using RimWorld;
using Verse;

namespace LostForest
{
    [DefOf]
    public static class LF_RefResearchProjectDefOf
    {
        public static ResearchProjectDef DeepDrilling;
        public static ResearchProjectDef MoisturePump;
    }
}
