/*
 * Binds job defs by name through [DefOf], so code that hands out jobs can build them from these
 * fields. Each field name must match a JobDef's defName exactly, or the field stays null and an
 * error is logged at startup.
 */
using RimWorld;
using Verse;

namespace LostForest
{
    [DefOf]
    public static class LFJobDefOf
    {
        public static JobDef LFJob_WaterwayDrawing;
        public static JobDef LFJob_KAZUSASystem;
        public static JobDef LFJob_WaterVeinDrill;

        public static JobDef LFJob_RestInHotSpring;
        public static JobDef LFJob_RefleshInSpring;
        public static JobDef LFJob_FoxianHealing;
        public static JobDef LFJob_AnimalRetreat;
        public static JobDef LFJob_AnimalBeatFire;
        public static JobDef LFJob_FirstAid;
        public static JobDef LFJob_InteractWith;

        public static JobDef LFJob_RefuelLantern;
        public static JobDef LFJob_CastDrarrLanguage;
    }
}
