/*
 * A job in which a pawn carrying the azure drarr comp walks onto the target pawn's cell, waits
 * with a progress bar and the tend sound, applies the spell effect, then jumps back to walking, so
 * it repeats until the job ends. Reservation fails without the comp. The job fails once the caster
 * can no longer talk or has no casting language selected.
 */
using System.Collections.Generic;
using RimWorld;
using Verse;
using Verse.AI;

namespace LostForest
{
    public class JobDriver_LFCastDrarrLanguage : JobDriver
    {
        /// <summary>
        /// Casts target A to Pawn, so reading this when target A is not a pawn throws an invalid
        /// cast.
        /// </summary>
        protected Pawn Target => (Pawn)job.targetA.Thing;

        protected CompLFPureBloodOfAzureDrarr DrarrComp => pawn.GetComp<CompLFPureBloodOfAzureDrarr>();

        protected float progress;

        protected int castTick;

        protected int duration;

        public float rangeMax;

        protected void DoSpellEffect()
        {
        }

        public override bool TryMakePreToilReservations(bool errorOnFailed)
        {
            // The FailOn condition in MakeNewToils reads castingLanguage from this comp, so the
            // job must not start without it.
            if (DrarrComp is null)
            {
                return false;
            }

            // Reserves target A for a single pawn, with -1 taking the whole stack.
            if (!pawn.Reserve(job.targetA, job, 1, -1, null, errorOnFailed))
            {
                return false;
            }

            return true;
        }

        protected override IEnumerable<Toil> MakeNewToils()
        {
            this.FailOnDespawnedNullOrForbidden(TargetIndex.A);
            this.FailOn(() => !pawn.health.capacities.CapableOf(PawnCapacityDefOf.Talking) ||
                              DrarrComp.castingLanguage == DrarrLanguages.None);
            AddEndCondition(delegate { return JobCondition.Ongoing; });
            AddFinishAction(delegate
            {
            });
            var interactionCell = PathEndMode.OnCell;
            var gotoToil = Toils_Goto.GotoThing(TargetIndex.A, interactionCell);
            yield return gotoToil;

            yield return Toils_General.Do(() =>
            {
            });

            // Waits 120 ticks (two seconds at normal speed) and fails if the caster stops touching
            // the target's cell; the progress bar is drawn on the target.
            yield return ToilEffects
                .PlaySustainerOrSound(
                    ToilEffects.WithProgressBarToilDelay(
                        Toils_General.Wait(120)
                            .FailOnCannotTouch(TargetIndex.A, interactionCell),
                        TargetIndex.A, false, -0.5f), SoundDefOf.Interact_Tend);
            var toil = new Toil();

            toil.initAction = delegate
            {
                var actor = toil.actor;

                DoSpellEffect();
                // With endAfterTendedOnce set, a single cast ends the job. Otherwise the jump
                // below loops back to walking and casts again.
                if (toil.actor.CurJob.endAfterTendedOnce)
                {
                    actor.jobs.EndCurrentJob(JobCondition.Succeeded);
                }
            };
            toil.defaultCompleteMode = ToilCompleteMode.Instant;
            yield return toil;
            yield return Toils_Jump.Jump(gotoToil);
        }
    }
}
