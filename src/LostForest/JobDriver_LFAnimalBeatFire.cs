/*
 * A job in which a pawn with the beat-fire comp walks until it touches the target fire, strikes it
 * for 32 extinguish damage when its body is free, then jumps back to walking. It keeps striking
 * until the fire despawns and the despawn check fails the job. Each strike sets a cooldown stance
 * taken from the verb's cooldown time, and while that stance lasts the pawn is full-body busy, so
 * later passes skip the strike.
 */
using Verse;
using Verse.AI;
using Verse.Sound;
using System.Collections.Generic;
using RimWorld;


namespace LostForest
{
    public class JobDriver_LFAnimalBeatFire : JobDriver
    {
        /// <summary>
        /// Cached in TryMakePreToilReservations. ExposeData does not save it, so after a load it is
        /// null until the strike toil fetches it again from the comp.
        /// </summary>
        private Verb_LFBeatFire verb_LFBeatFire;
        public override void ExposeData()
        {
            base.ExposeData();
            Scribe_Values.Look(ref this.nextBeatableTick, "nextBeatableTick", -1);
        }

        protected Fire TargetFire => (Fire)job.targetA.Thing;

        public override bool TryMakePreToilReservations(bool errorOnFailed)
        {
            // Returns false without the verb, so the job never starts for a pawn lacking the comp.
            // The fire itself is never reserved.
            verb_LFBeatFire = pawn.GetComp<CompLFBeatFireVerb>()?.verb;
            if (verb_LFBeatFire is null) {
                return false;
            }
            return true;
        }

        protected override IEnumerable<Toil> MakeNewToils()
        {
            this.FailOnDespawnedNullOrForbidden(TargetIndex.A);
            this.FailOn(delegate
            {
                return false;
            });
            var gotoToil = Toils_Goto.GotoThing(TargetIndex.A, PathEndMode.Touch);
            yield return gotoToil;
            yield return Toils_General.Do(delegate
            {
            });
            var newToil = new Toil();
            newToil.initAction = delegate
            {
                if (verb_LFBeatFire == null) {
                    verb_LFBeatFire = pawn.GetComp<CompLFBeatFireVerb>()?.verb;
                    if (verb_LFBeatFire is null) {
                        Log.ErrorOnce(pawn + " tried to beat fire " + TargetFire + " but has no beat fire verb.", 935137531);
                    }

                }
                if (!pawn.stances.FullBodyBusy)
                {
					TargetFire.TakeDamage(new DamageInfo(DamageDefOf.Extinguish, 32f, 0f, -1f, pawn));
                    pawn.Drawer.Notify_MeleeAttackOn(TargetFire);

					if (verb_LFBeatFire.verbProps.soundCast != null) {
						verb_LFBeatFire.verbProps.soundCast.PlayOneShot(new TargetInfo(pawn.Position, pawn.Map, false));
					}
                    // Cooldown ticks are the seconds times 60. For example, the constructor's 1.1
                    // seconds gives 66 ticks.
                    pawn.stances.SetStance(new Stance_Cooldown((int)(verb_LFBeatFire.verbProps.defaultCooldownTime * 60), TargetFire, verb_LFBeatFire));
                }
            };
            // Each pass takes a tick, so a busy pawn beside the fire waits out its cooldown.
            newToil.defaultCompleteMode = ToilCompleteMode.Delay;
            newToil.defaultDuration = 1;
            yield return newToil;
            yield return Toils_Jump.Jump(gotoToil);
        }

        private bool StartBeatingFireIfAnyAt(IntVec3 cell, Toil nextToil)
        {
            List<Thing> thingList = cell.GetThingList(Map);
            for (int i = 0; i < thingList.Count; i++)
            {
                if (thingList[i] is Fire fire && fire.parent is null)
                {
                    job.targetA = fire;
                    pawn.pather.StopDead();
                    JumpToToil(nextToil);
                    return true;
                }
            }
            return false;
        }


        private int nextBeatableTick = -1;
    }
}
