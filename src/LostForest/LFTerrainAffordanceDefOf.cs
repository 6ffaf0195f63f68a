/*
 * Binds terrain affordance defs through [DefOf]: two LF-prefixed spring affordances plus two
 * unprefixed names that must match existing defNames exactly.
 */
using RimWorld;
using Verse;

namespace LostForest
{
    [DefOf]
    public static class LFTerrainAffordanceDefOf
    {
        public static TerrainAffordanceDef LFTrAf_Spring;
        public static TerrainAffordanceDef LFTrAf_HotSpring;

        public static TerrainAffordanceDef ShallowWater;
        public static TerrainAffordanceDef Bridgeable;
    }
}
