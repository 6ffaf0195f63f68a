/*
 * Runs an animal retreat. It reserves the destination cell in target A, shows the fleeing overlay
 * for colonists, walks to the cell and waits there. The whole job fails once RetreatDuration ticks
 * have passed since it started. Target B carries the danger the job giver passed in.
 */
using System.Collections.Generic;
using System.Diagnostics;
using RimWorld;
using Verse;
using Verse.AI;

namespace LostForest
{
	public class JobDriver_LFAnimalRetreat : JobDriver
	{
		protected const TargetIndex DestInd = TargetIndex.A;

		protected const TargetIndex DangerInd = TargetIndex.B;

		public int RetreatDuration = 120;

		public override bool TryMakePreToilReservations(bool errorOnFailed)
		{
			// The destination cell is reserved so other pawns avoid picking it, and the method
			// always returns true, so the job is never refused here.
			pawn.Map.pawnDestinationReservationManager.Reserve(pawn, job, job.GetTarget(DestInd).Cell);
			return true;
		}

		[DebuggerHidden]
		protected override IEnumerable<Toil> MakeNewToils()
		{
			// This limit covers the whole job: a job started at tick 5000 fails after tick 5120,
			// even while the pawn is still walking, so the 120-tick wait may never finish.
			this.FailOn(() => Find.TickManager.TicksGame > startTick + RetreatDuration);
			yield return new Toil
			{
				atomicWithPrevious = true,
				defaultCompleteMode = ToilCompleteMode.Instant,
				initAction = delegate
				{
					if (pawn.IsColonist)
					{
						MoteMaker.MakeColonistActionOverlay(pawn, ThingDefOf.Mote_ColonistFleeing);
					}
				}
			};
			yield return Toils_Goto.GotoCell(DestInd, PathEndMode.OnCell);
			yield return new Toil
			{
				defaultCompleteMode = ToilCompleteMode.Delay,
				defaultDuration = 120,
				tickAction = delegate
				{
					// Every 30 ticks the job is ended forcibly if the pawn should start fleeing by
					// the normal self-defence rules.
					if (pawn.IsHashIntervalTick(30) && SelfDefenseUtility.ShouldStartFleeing(pawn))
					{
						EndJobWith(JobCondition.InterruptForced);
					}
				}
			};
		}
	}
}
