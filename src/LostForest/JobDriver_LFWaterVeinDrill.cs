/*
 * Moves a pawn to a water vein drill's interaction cell and works it every tick, adding progress
 * through the drill's comp and mining experience until a fail condition stops the job.
 */
using System.Collections.Generic;
using RimWorld;
using Verse;
using Verse.AI;

namespace LostForest
{
	public class JobDriver_LFWaterVeinDrill : JobDriver
	{
		public override bool TryMakePreToilReservations(bool errorOnFailed)
		{
			return this.pawn.Reserve(this.job.targetA, this.job, 1, -1, null, errorOnFailed);
		}
		protected override IEnumerable<Toil> MakeNewToils()
		{
			this.FailOnDespawnedNullOrForbidden(TargetIndex.A);
			this.FailOnBurningImmobile(TargetIndex.A);
			// This check runs for the whole job and stops it once the drill comp reports it cannot
			// drill now.
			this.FailOn(delegate
					{
					    CompLFWaterVeinDrill comp = this.job.targetA.Thing.TryGetComp<CompLFWaterVeinDrill>();
					    return !comp.CanDrillNow();
					});
			yield return Toils_Goto.GotoThing(TargetIndex.A, PathEndMode.InteractionCell);
			Toil work = new Toil();
			work.tickAction = delegate
				{
						Pawn actor = work.actor;
						Building drill = (Building)actor.CurJob.targetA.Thing;
				    CompLFWaterVeinDrill comp = drill.GetComp<CompLFWaterVeinDrill>();
						comp.DrillWorkDone(actor);
						actor.skills.Learn(SkillDefOf.Mining, 0.065f);
				};
			// The work toil never completes on its own; the work continues until a fail condition
			// trips or the job is ended from outside.
			work.defaultCompleteMode = ToilCompleteMode.Never;
			work.WithEffect(EffecterDefOf.Drill, TargetIndex.A);
			work.FailOnCannotTouch(TargetIndex.A, PathEndMode.InteractionCell);
			work.activeSkill = (() => SkillDefOf.Mining);
			yield return work;
		}
	}
}
