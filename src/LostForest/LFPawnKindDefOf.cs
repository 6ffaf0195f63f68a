/*
 * Binds pawn kind defs by name through [DefOf]; several share names with ThingDefs in LFDefOf,
 * which works because lookup is done per def type.
 */
using RimWorld;
using Verse;

namespace LostForest
{
    [DefOf]
    public static class LFPawnKindDefOf
    {
        public static PawnKindDef LF_Foxia;
        public static PawnKindDef LF_Lefca;
        public static PawnKindDef LF_Wolvern;
        public static PawnKindDef LF_Glacia;
        public static PawnKindDef LF_Flammelia;
        public static PawnKindDef LF_PetiteServantDragon;
        public static PawnKindDef LF_Dragonia;
    }
}
