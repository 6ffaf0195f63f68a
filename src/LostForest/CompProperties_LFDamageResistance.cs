/*
 * Properties bound to CompLFDamageResistance; the Lim default of -1 is never adopted, since only
 * positive limits are.
 */
using Verse;

namespace LostForest
{
    public class CompProperties_LFDamageResistance : CompProperties
    {
        public float Mult = 1f;

        public float Lim = -1f;

        public CompProperties_LFDamageResistance()
        {
            compClass = typeof(CompLFDamageResistance);
        }
    }
}
