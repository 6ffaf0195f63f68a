/*
 * Carries two per-def float bonuses, ExtraForage and ExtraMassCap, both 0 unless set in the def.
 * The comp itself only exposes them through Props.
 */
using RimWorld;
using Verse;

namespace LostForest
{
    public class CompProperties_LFCaravanBonus : CompProperties
    {
        public float ExtraForage = 0f;

        public float ExtraMassCap = 0f;

        public CompProperties_LFCaravanBonus()
        {
            this.compClass = typeof(CompLFCaravanBonus);
        }
    }

    public class CompLFCaravanBonus : ThingComp
    {
        public CompProperties_LFCaravanBonus Props => (CompProperties_LFCaravanBonus)props;
    }
}
