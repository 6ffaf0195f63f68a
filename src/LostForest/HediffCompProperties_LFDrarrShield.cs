/*
 * Shield settings: a tick duration range (fixed at 900) and a starting shield HP of 80.
 */
using Verse;

namespace LostForest
{
    public class HediffCompProperties_LFDrarrShield : HediffCompProperties
    {
        public IntRange durationTicks = new IntRange(900, 900);

        public float shieldHP = 80f;

        public HediffCompProperties_LFDrarrShield()
        {
            compClass = typeof(HediffComp_LFDrarrShield);
        }
    }
}
