/*
 * Gives a Foxia pawn a healing job aimed at a player-faction pawn that has permanent wounds, needs
 * no tending and can be reserved and reached. Colonists come first, then other player pawns that
 * are neither colonists nor prisoners, then the healer itself. Within each group the target is
 * picked at random.
 */
using System.Collections.Generic;
using Verse;
using Verse.AI;
using RimWorld;

namespace LostForest
{
    public class JobGiver_LFFoxianHealing : ThinkNode_JobGiver
    {
        protected override Job TryGiveJob(Pawn pawn)
        {
            // Any other race logs a message and gets no job.
            bool foxiaFlag = (pawn.kindDef.race == LFDefOf.LF_Foxia);
            if (!foxiaFlag)
            {
                Log.Message("LFJob_FoxianHealing is unique to Foxia only.",false);
                return null;
            }

            Pawn target = null;
            // The healer itself can be picked here if it is a colonist.
            List<Pawn> list = pawn.Map.mapPawns.AllPawnsSpawned.FindAll((Pawn x) => x.Faction == Faction.OfPlayer && !x.health.HasHediffsNeedingTendByPlayer() && x.IsColonist && AI.NPC_HasOldWounds(x) && pawn.CanReserveAndReach(x, PathEndMode.Touch, Danger.Deadly));
            target = list.Count > 0 ? list.RandomElement() : null;
            if(target != null)
            {
                return new Job(LFJobDefOf.LFJob_FoxianHealing, new LocalTargetInfo(target));
            }
            // Second group, such as the player's animals; the healer itself is excluded.
            List<Pawn> list2 = pawn.Map.mapPawns.AllPawnsSpawned.FindAll((Pawn x) => x.Faction == Faction.OfPlayer && !x.health.HasHediffsNeedingTendByPlayer() && !x.IsColonist && !x.IsPrisoner && x != pawn && AI.NPC_HasOldWounds(x) && pawn.CanReserveAndReach(x, PathEndMode.Touch, Danger.Deadly));
            target = list2.Count > 0 ? list2.RandomElement() : null;
            if(target != null)
            {
                return new Job(LFJobDefOf.LFJob_FoxianHealing, new LocalTargetInfo(target));
            }
            // Last resort: the healer treats its own permanent wounds, with no reserve or reach
            // check.
            if (AI.NPC_HasOldWounds(pawn)) return new Job(LFJobDefOf.LFJob_FoxianHealing, new LocalTargetInfo(pawn));
            return null;
        }
    }
}
