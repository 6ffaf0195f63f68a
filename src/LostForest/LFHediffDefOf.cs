/*
 * Binds hediff defs by field name through RimWorld's [DefOf] mechanism, so other code can add or
 * check these hediffs without a database lookup. It covers the mod's own LF-prefixed effects and a
 * separate group of unprefixed hediffs used for defoliant handling.
 */
using RimWorld;
using Verse;

namespace LostForest
{
    [DefOf]
    public static class LFHediffDefOf
    {
        public static HediffDef HedOmikuji;
        public static HediffDef HedMysteriousHerb;
        public static HediffDef HedNutChocolate;
        //HotSpringWarmthEffect
        public static HediffDef Hed_HotSpringWarmth;
        /// <summary>
        /// Cold-spring counterpart of the warmth hediff bound just above it.
        /// </summary>
        public static HediffDef Hed_ColdSpringCoolness;
        public static HediffDef Hed_LFBathing;
        public static HediffDef Hed_LFGuardianPride;
        public static HediffDef Hed_LFMetabolicSaving;
        public static HediffDef Hed_LFAdrenalineBurst;
        public static HediffDef Hed_LFSolidLoyalty;
        public static HediffDef Hed_LFPureBloodOfAzureDrarr;
        public static HediffDef Hed_LFEyeOfTheDrarrAzure;
        public static HediffDef Hed_LFDrarrShield;


        //For Defoliant
        public static HediffDef GutWorms;         // 腸内虫
        public static HediffDef MuscleParasites;  // 筋肉寄生虫

        /// <summary>
        /// These names carry no LF prefix and bind only if hediff defs with exactly these defNames
        /// are loaded.
        /// </summary>
        public static HediffDef FibrousMechanites;// 繊維ナノマシン
        public static HediffDef SensoryMechanites;// 感覚ナノマシン

        public static HediffDef Crush;            // 圧壊
        public static HediffDef Crack;            // 亀裂
        public static HediffDef Frostbite;        // 凍傷
    }
}
