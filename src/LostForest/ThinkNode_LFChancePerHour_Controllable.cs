/*
 * A think node that tries its child nodes at most once per mean time between events, and only when
 * a seeded roll succeeds. The tick of the last try is kept in the pawn's thinkData under this
 * node's key. The roll is seeded from the pawn and the current hour, so repeated checks within one
 * hour give the same result.
 */
using System;
using Verse;
using Verse.AI;


namespace LostForest {
    public class ThinkNode_LFChancePerHour_Controllable : ThinkNode_Priority {
        private int GetLastTryTick(Pawn pawn) {
            int result;
            if (pawn.mindState.thinkData.TryGetValue(UniqueSaveKey, out int lastTryTick)) {
                result = lastTryTick;
            } else {
                result = -99999;
            }
            return result;
        }
        private void SetLastTryTick(Pawn pawn, int tick) {
            pawn.mindState.thinkData[UniqueSaveKey] = tick;
        }
        public override ThinkResult TryIssueJobPackage(Pawn pawn, JobIssueParams jobParams) {
            // Example: with mtbDays 0.5, MtbHours is 12, and the node waits 30000 ticks after the
            // last try before it rolls again.
            if (Find.TickManager.TicksGame < GetLastTryTick(pawn) + Math.Round(MtbHours(pawn) * 2500f)) {
                return ThinkResult.NoJob;
            }
            SetLastTryTick(pawn, Find.TickManager.TicksGame);
            float mtb = MtbHours(pawn);
            if (mtb <= 0f) {
                return ThinkResult.NoJob;
            }
            Rand.PushState();
            int salt = Gen.HashCombineInt(UniqueSaveKey, 26504059);
            Rand.Seed = Rand.RandSeedForHour(pawn, salt);
            // The mean time is mtb times 2500 ticks, and it is checked over one 2500-tick span.
            // For 12 hours, the chance is about 1 in 12.
            bool occurs = Rand.MTBEventOccurs(mtb, 2500f, 2500f);
            Rand.PopState();
            if (occurs) {
                return base.TryIssueJobPackage(pawn, jobParams);
            }
            return ThinkResult.NoJob;
        }
        public override ThinkNode DeepCopy(bool resolve = true) {
            var thinkNode_ChancePerHour = (ThinkNode_LFChancePerHour_Controllable)base.DeepCopy(resolve);
            thinkNode_ChancePerHour.mtbHours = mtbHours;
            thinkNode_ChancePerHour.mtbDays = mtbDays;
            return thinkNode_ChancePerHour;
        }
        protected float MtbHours(Pawn Pawn) {
            // mtbDays wins when it is positive. If both stay at -1, the result is not positive and
            // the node never issues a job.
            if (mtbDays > 0f) {
                return mtbDays * 24f;
            }
            return mtbHours;
        }
        private float mtbHours = -1f;
        private float mtbDays = -1f;
    }
}
