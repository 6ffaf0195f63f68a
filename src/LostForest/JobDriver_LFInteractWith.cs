/*
 * A job in which a pawn walks to a dragon pawn and, when that dragon holds a quest, starts the
 * matching quest and ends successfully. The final toil's action is chosen from the target's def
 * while the toils are built: the servant dragon starts quest 00, and the Dragonia starts quest 01
 * with both pawns. The job fails if the target despawns, is downed, cannot be casually interrupted
 * or is in an aggressive mental state, or if it holds no quest once the timeout has passed.
 */
using System.Collections.Generic;
using Verse;
using Verse.AI;
using RimWorld;
using Verse.Sound;

namespace LostForest {
	public class JobDriver_LFInteractWith : JobDriver {
        /// <summary>
        /// Number of ticks after startTick during which a target without a quest is still accepted.
        /// The FailOn below only applies Interactable after this many ticks.
        /// </summary>
        public int InteractionTimeout = 1800;
		protected const TargetIndex Target = TargetIndex.A;
		protected const TargetIndex DangerInd = TargetIndex.B;

        protected bool Interactable() {

			// Matches on kindDef, while the final toil matches on def, so both must agree for the
			// quest to start.
			if((job.targetA.Thing as Pawn) is Pawn pawn) {

				if (pawn.kindDef == LFPawnKindDefOf.LF_PetiteServantDragon) {
					var compQuest = pawn.GetComp<CompLFServantDragonGenus>();
					if (compQuest.HoldingQuest) {
						return true;
					}
				} 
				if (pawn.kindDef == LFPawnKindDefOf.LF_Dragonia) {
					var compQuest = pawn.GetComp<CompLFPureBloodOfAzureDrarr>();
					if (compQuest.HoldQuest_GaitOfAncientOne) {
						return true;
					}
				}
				
			} 

			return false;
		}
		public override bool TryMakePreToilReservations(bool errorOnFailed) {
			return pawn.Reserve(job.GetTarget(TargetIndex.A), job, 1, -1, null, errorOnFailed);
		}
		protected override IEnumerable<Toil> MakeNewToils() {
			this.FailOnDespawnedNullOrForbidden(TargetIndex.A);
			this.FailOnDowned(TargetIndex.A);
			this.FailOnNotCasualInterruptible(TargetIndex.A);
			this.FailOnAggroMentalState(TargetIndex.A);
			this.FailOn(delegate
			{
				// Example: with startTick 1000 and a target holding no quest, the job fails only
				// from tick 2801 on.
				return !Interactable() && Find.TickManager.TicksGame > startTick + InteractionTimeout;
			});
			var gotoToil = Toils_Goto.GotoThing(TargetIndex.A, PathEndMode.Touch);
			yield return gotoToil;

			Toil clt = Toils_Interpersonal.GotoInteractablePosition(TargetIndex.A);

			yield return clt;

			Toil FinalToil = new Toil();

			// If the target matches neither def, initAction stays unset, and the instant toil ends
			// the job without any effect.
			if(job.targetA.Thing is Pawn pw) {
				if(pw.def == LFDefOf.LF_PetiteServantDragon) {
					FinalToil.initAction = delegate {
                    var compQuest = pw.GetComp<CompLFServantDragonGenus>();
                    if (compQuest != null && compQuest.HoldingQuest && !compQuest.Disabled) {
                        QuestUtility.Do_LFQuest00();
                        pawn.jobs.EndCurrentJob(JobCondition.Succeeded);
						}
					};
				}
				if(pw.def == LFDefOf.LF_Dragonia) {
					FinalToil.initAction = delegate {
                    var compQuest = pw.GetComp<CompLFPureBloodOfAzureDrarr>();
                    if (compQuest != null && compQuest.HoldQuest_GaitOfAncientOne && !compQuest.Disabled) {
                        QuestUtility.Do_LFQuest01(pw, pawn);
                        pawn.jobs.EndCurrentJob(JobCondition.Succeeded);
						}
					};
				}
			}

            FinalToil.defaultCompleteMode = ToilCompleteMode.Instant;
			yield return FinalToil;
		}
		public override string GetReport() {
			if(job.targetA.Thing as Pawn is Pawn pawn) {
				return "InteractingPawnWith".Translate(pawn.KindLabel);
			}
			return job.def.reportString;
		}
	}
}
