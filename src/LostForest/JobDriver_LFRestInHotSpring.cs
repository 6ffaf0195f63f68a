/*
 * Job driver for lying in a hot spring for joy. The pawn passes the spring thing (target B) on its
 * way to a chosen cell (target A), then lies there face up with apparel hidden and a bathing
 * hediff applied for the job's joy duration. When the toil ends, the visual and hediff changes are
 * undone. Its inspect text depends on roof, game condition, sun glow and time of day.
 */
using System.Collections.Generic;
using RimWorld;
using Verse;
using Verse.AI;

namespace LostForest
{
	public class JobDriver_LFRestInHotSpring : JobDriver_VisitJoyThing
	{
		private Thing SpringThing
		{
			get
			{
				return this.job.GetTarget(TargetIndex.B).Thing;
			}
		}

		/// <summary>
		/// Reservations are taken inside the toils instead, so starting always succeeds and the
		/// reserve toils end the job if B or A is already held.
		/// </summary>
		public override bool TryMakePreToilReservations(bool errorOnFailed)
		{
			return true;
		}

		protected override IEnumerable<Toil> MakeNewToils()
		{
			// An empty instant toil whose only role is to carry the destroyed/null/forbidden check
			// on the spring thing before anything is reserved.
			yield return new Toil().FailOnDestroyedNullOrForbidden(TargetIndex.B);
			yield return Toils_Reserve.Reserve(TargetIndex.B, 1, -1);
			yield return Toils_Goto.GotoThing(TargetIndex.B, PathEndMode.OnCell);
			yield return Toils_Reserve.Reserve(TargetIndex.A, 1, -1);
			yield return Toils_Goto.GotoCell(TargetIndex.A, PathEndMode.OnCell);

			// Apparel graphics are cleared on start and rebuilt by ResolveAllGraphics in the
			// finish action, which runs however the toil ends, so the pawn does not stay drawn
			// without clothes.
			var toil = new Toil();
			toil.initAction = () =>
			{
				this.pawn.jobs.posture = PawnPosture.LayingOnGroundFaceUp;
				this.pawn.Drawer.renderer.graphics.apparelGraphics.Clear();

				pawn.health.AddHediff(LFHediffDefOf.Hed_LFBathing);
			};
			toil.tickAction = () =>
			{
				PawnUtility.GainComfortFromCellIfPossible(this.pawn, false);
				PawnUtility.GainComfortFromThingIfPossible(this.pawn, this.job.targetB.Thing);
				// Joy gain factor 1.8; JoyTickCheckEnd may end the job before joyDuration runs
				// out.
				JoyUtility.JoyTickCheckEnd(this.pawn, JoyTickFullJoyAction.None, 1.8f);
			};
			toil.AddFinishAction(delegate
			{
				JoyUtility.TryGainRecRoomThought(this.pawn);
				this.pawn.Drawer.renderer.graphics.ResolveAllGraphics();

                if (pawn.health.hediffSet.HasHediff(LFHediffDefOf.Hed_LFBathing))
                {
                    pawn.health.RemoveHediff(pawn.health.hediffSet.GetFirstHediffOfDef(LFHediffDefOf.Hed_LFBathing));
                }
			});
			toil.defaultCompleteMode = ToilCompleteMode.Delay;
			toil.defaultDuration = this.job.def.joyDuration;
			yield return toil;
		}

		/// <summary>
		/// Checks run in order and the first match wins: roofed, eclipse, aurora, then sun glow
		/// below 0.1 or at least 0.65, else which half of the day it is. E.g. glow 0.3 at
		/// DayPercent 0.7 reports sunset.
		/// </summary>
		public override string GetReport()
		{
			var position = this.pawn.Position;
			if (position.Roofed(this.Map))
			{
				return "RelaxingInHotSpring".Translate();
			}

			if (this.Map.gameConditionManager.ConditionIsActive(GameConditionDefOf.Eclipse))
			{
				return "WatchingEclipseAtHotSpring".Translate();
			}

			if (this.Map.gameConditionManager.ConditionIsActive(GameConditionDefOf.Aurora))
			{
				return "WatchingAuroraAtHotSpring".Translate();
			}

			float sunGlow = GenCelestial.CurCelestialSunGlow(this.Map);
			if (sunGlow < 0.1f)
			{
				return "StargazingAtHotSpring".Translate();
			}

			if (sunGlow >= 0.65f)
			{
				return "CloudWatchingAtHotSpring".Translate();
			}

			if (GenLocalDate.DayPercent(this.pawn) < 0.5f)
			{
				return "WatchingSunriseAtHotSpring".Translate();
			}

			return "WatchingSunsetAtHotSpring".Translate();
		}

		/// <summary>
		/// This wait-tick hook from JobDriver_VisitJoyThing uses a lower joy factor of 1.5 and
		/// passes the spring as the joy building, so SpringThing must be a Building here.
		/// </summary>
		protected override void WaitTickAction()
		{
			PawnUtility.GainComfortFromCellIfPossible(this.pawn, false);
			JoyUtility.JoyTickCheckEnd(this.pawn, JoyTickFullJoyAction.None, 1.5f, (Building)this.SpringThing);
		}
	}
}
