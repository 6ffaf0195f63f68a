/*
 * Runs a joy job in which the pawn walks onto the spring thing in target B, then to the cell in
 * target A. There it lies face up with its apparel graphics cleared and a bathing hediff added,
 * and gains comfort and joy each tick for the job's joy duration. The finish action rebuilds the
 * graphics and removes the hediff, so both changes last only while that toil runs. GetReport picks
 * the status line from the roof over the pawn, active eclipse or aurora conditions, sun glow and
 * time of day.
 */
using System.Collections.Generic;

using UnityEngine;
using RimWorld;
using Verse;
using Verse.AI;

namespace LostForest
{
    // 修改自原版 JobDriver_WatchBuilding
    public  class JobDriver_LFRefleshInSpring :JobDriver_VisitJoyThing
    {
        private Thing SpringThing => base.job.GetTarget(TargetIndex.B).Thing;

		/// <summary>
		/// Returns true without reserving anything up front; targets B and A are reserved by their
		/// own toils inside MakeNewToils instead.
		/// </summary>
		public override bool TryMakePreToilReservations(bool errorOnFailed)
		{
			return true;
		}

		protected override IEnumerable<Toil> MakeNewToils()
		{
			// An empty toil ends at once, so this null, destroyed or forbidden check on the spring
			// applies only as the job starts.
			yield return new Toil().FailOnDestroyedNullOrForbidden(TargetIndex.B);
			yield return Toils_Reserve.Reserve(TargetIndex.B);
			yield return Toils_Goto.GotoThing(TargetIndex.B, PathEndMode.OnCell);
			yield return Toils_Reserve.Reserve(TargetIndex.A);
			yield return Toils_Goto.GotoCell(TargetIndex.A, PathEndMode.OnCell);
			Toil toil = new Toil();
			toil.initAction = delegate
			{
				// The pawn lies on the ground and is drawn without apparel until
				// ResolveAllGraphics in the finish action rebuilds its graphics.
				pawn.jobs.posture = PawnPosture.LayingOnGroundFaceUp;
				pawn.Drawer.renderer.graphics.apparelGraphics.Clear();
				pawn.health.AddHediff(LFHediffDefOf.Hed_LFBathing, default(BodyPartRecord),default(DamageInfo?),default(DamageWorker.DamageResult));

			};
			toil.tickAction = delegate
			{
				PawnUtility.GainComfortFromCellIfPossible(pawn);
				PawnUtility.GainComfortFromThingIfPossible(pawn, job.targetB.Thing);
				// Joy is gained at factor 1.8 each tick; with JoyTickFullJoyAction.None, reaching
				// full joy is not acted on here.
				JoyUtility.JoyTickCheckEnd(pawn, JoyTickFullJoyAction.None, 1.8f);
			};
			// Finish actions run whenever the toil ends, including on interruption, so the
			// recreation-room thought, graphics rebuild and hediff removal always follow the bath.
			toil.AddFinishAction(delegate
			{
				JoyUtility.TryGainRecRoomThought(pawn);
				pawn.Drawer.renderer.graphics.ResolveAllGraphics();
				// Guarded so RemoveHediff is only called with a bathing hediff that is actually
				// present.
				if (pawn.health.hediffSet.HasHediff(LFHediffDefOf.Hed_LFBathing))
				{
					pawn.health.RemoveHediff(pawn.health.hediffSet.GetFirstHediffOfDef(LFHediffDefOf.Hed_LFBathing));
				}
			});
			toil.defaultCompleteMode = ToilCompleteMode.Delay;
			// Delay mode ends the toil after joyDuration ticks taken from the job def.
			toil.defaultDuration = job.def.joyDuration;
			yield return toil;
		}

		/// <summary>
		/// Checks run in order and the first match wins: a roof over the pawn beats any sky state,
		/// and an eclipse beats an aurora. After that, glow below 0.1 counts as night and 0.65 or
		/// more as full day. Between those, the half-day mark splits sunrise from sunset: glow 0.3
		/// at DayPercent 0.7 gives the sunset string.
		/// </summary>
		public override string GetReport()
        {
            IntVec3 position = pawn.Position;
            if (position.Roofed(base.Map))
            {
                return "RefleshingInSpring".Translate();
            }
            if (base.Map.gameConditionManager.ConditionIsActive(GameConditionDefOf.Eclipse))
            {
                return "WatchingEclipseAtSpring".Translate();
            }
            if (base.Map.gameConditionManager.ConditionIsActive(GameConditionDefOf.Aurora))
            {
                return "WatchingAuroraAtSpring".Translate();
            }
            float sunGlow = GenCelestial.CurCelestialSunGlow(base.Map);
            if (sunGlow < 0.1f)
            {
                return "StargazingAtSpring".Translate();
            }
            if (sunGlow >= 0.65f)
            {
                return "CloudWatchingAtSpring".Translate();
            }
            if (GenLocalDate.DayPercent(pawn) < 0.5f)
            {
                return "WatchingSunriseAtSpring".Translate();
            }
            return "WatchingSunsetAtSpring".Translate();
        }

        /// <summary>
        /// Tick hook of the base visit-joy driver; it gives cell comfort and joy at factor 1.5 with
        /// the spring as joy source, and the cast needs target B to be a Building.
        /// </summary>
        protected override void WaitTickAction()
        {
            PawnUtility.GainComfortFromCellIfPossible(pawn);
            JoyUtility.JoyTickCheckEnd(pawn, JoyTickFullJoyAction.None, 1.5f, (Building)SpringThing);
        }
    }
}
