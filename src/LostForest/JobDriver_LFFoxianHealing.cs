/*
 * Heals old wounds. The doctor walks to the patient, holds them for 180 ticks, then removes one
 * permanent injury, and loops through the final jump until none are left. A Masochist patient
 * refuses 90% of the time, which ends the job with a message. Each removal posts a success
 * message.
 */
using RimWorld;
using UnityEngine;
using LostForest;
using System.Collections.Generic;
using Verse;
using Verse.AI;

namespace LostForest
{
    public class JobDriver_LFFoxianHealing : JobDriver
	{
		private float CureProgress;
		protected Pawn Patient => (Pawn)job.targetA.Thing;

		public override void ExposeData()
		{
			base.ExposeData();
			Scribe_Values.Look(ref CureProgress, "CureProgress", 0f);
		}

		public override bool TryMakePreToilReservations(bool errorOnFailed)
		{
			if (!pawn.Reserve(Patient, job, 1, -1, null, errorOnFailed))
			{
				return false;
			}
			return true;
		}

		protected override IEnumerable<Toil> MakeNewToils()
		{
			this.FailOnDespawnedNullOrForbidden(TargetIndex.A);
			this.FailOnDowned(TargetIndex.A);
			this.FailOnNotCasualInterruptible(TargetIndex.A);
			// The job fails as soon as the patient has no old wounds left by other means; the pass
			// that removes the last one ends the loop started by the jump at the end as succeeded.
			base.AddFailCondition(() => !AI.NPC_HasOldWounds(Patient));
			this.FailOnAggroMentalState(TargetIndex.A);
			PathEndMode interactionCell = Patient == pawn ? PathEndMode.OnCell : PathEndMode.Touch;
			Toil gotoToil = Toils_Goto.GotoThing(TargetIndex.A, interactionCell);
			yield return gotoToil;
			yield return Toils_General.Do(delegate
			{
				if (Patient != pawn)
				{
					// The forced wait matches the 180-tick tending wait below.
					PawnUtility.ForceWait(Patient, 180, null, true);
				}
			});
			yield return ToilEffects.PlaySustainerOrSound(Toils_General.Wait(180).FailOnCannotTouch(TargetIndex.A, interactionCell).WithProgressBarToilDelay(TargetIndex.A), SoundDefOf.Interact_Tend);
			Toil toil = new Toil();
			toil.initAction = delegate
			{
				var value = Random.value;

				// Random.value lies between 0 and 1, so a value below 0.9 gives a 90% chance of
				// refusal; the job still ends as succeeded.
				if (Patient.story != null && Patient.story.traits.HasTrait(LFDefOf.Masochist) && value < 0.9f)
				{
					pawn.jobs.EndCurrentJob(JobCondition.Succeeded);

					Messages.Message
					(
						"MSG_FoxianHealingFailedBecauseOfTrait".Translate(Patient, pawn),
						Patient,
						MessageTypeDefOf.NeutralEvent,
						true
					);
				}
				else
				{
					var hediffs = Patient.health.hediffSet.hediffs;

					// The loop breaks after the first permanent injury, which removes exactly one
					// old wound per pass and stops iterating right after RemoveHediff changes the
					// list.
					for (int i = 0; i < hediffs.Count; i++)
					{
						var injury = hediffs[i] as Hediff_Injury;

						if (injury != null && injury.IsPermanent())
						{
							Patient.health.RemoveHediff(injury);
							// When the last old wound is gone the job ends here as succeeded;
							// otherwise the jump starts another pass. The message is shown in both
							// cases.
							if (!AI.NPC_HasOldWounds(Patient))
								pawn.jobs.EndCurrentJob(JobCondition.Succeeded);
							Messages.Message
							(
								"MSG_FoxianHealingSucceeded".Translate(Patient, pawn),
								Patient,
								MessageTypeDefOf.PositiveEvent,
								true
							);
							break;
						}
					}
				}
				
			};
			toil.defaultCompleteMode = ToilCompleteMode.Instant;
			yield return toil;
			yield return Toils_Jump.Jump(gotoToil);
			yield break;
		}
	}
}
