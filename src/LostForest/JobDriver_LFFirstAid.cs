/*
 * Runs first aid. The doctor walks to the patient, holds them in place, waits a time set by the
 * doctor's tier, tends through DoFirstAid, and repeats while the patient still needs tending.
 * DoFirstAid starts the doctor's cooldown and works out tend quality from MasteryQual, the bed,
 * self-tending and the room. GetOptimalHediffsToTendWithSingleTreatment chooses which hediffs one
 * treatment covers, using static scratch lists that each call overwrites.
 */
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.AI;

namespace LostForest
{
	public class JobDriver_LFFirstAid : JobDriver
	{
		private static List<Hediff> tmpHediffs = new List<Hediff>();

		private static List<Hediff> HediffsToFirstAid = new List<Hediff>();

		/// <summary>
		/// The wait is 600 - 30 × level ticks: 570 at level 1 and 450 at level 5.
		/// </summary>
		private const int BaseDuration = 600;

		private int tendTick;

		private float AidProgress;
		protected Pawn Patient => (Pawn)job.targetA.Thing;

		public override void ExposeData()
		{
			base.ExposeData();

			Scribe_Values.Look(ref tendTick, "tendTick", BaseDuration);
			Scribe_Values.Look(ref AidProgress, "AidProgress", 0f);
		}

		/// <summary>
		/// Takes the highest-priority tendable hediff, then adds every other hediff of the same def
		/// if tendAllAtOnce is set. Otherwise, with medicine, it adds more injuries while the total
		/// severity stays at or below 20. Example: 12 then 6 gives 18, which is added; adding 5
		/// would make 23, so it is skipped.
		/// </summary>
		public static void GetOptimalHediffsToTendWithSingleTreatment(Pawn patient, bool usingMedicine, List<Hediff> outHediffsToTend, List<Hediff> tendableHediffsInTendPriorityOrder = null)
		{
			outHediffsToTend.Clear();
			tmpHediffs.Clear();

			if (tendableHediffsInTendPriorityOrder != null)
			{
				tmpHediffs.AddRange(tendableHediffsInTendPriorityOrder);
			}
			else
			{
				List<Hediff> hediffs = patient.health.hediffSet.hediffs;
				for (int i = 0; i < hediffs.Count; i++)
				{
					if (hediffs[i].TendableNow())
					{
						tmpHediffs.Add(hediffs[i]);
					}
				}
				TendUtility.SortByTendPriority(tmpHediffs);
			}

			// If nothing is tendable, outHediffsToTend stays empty.
			if (!tmpHediffs.Any())
			{
				return;
			}

			Hediff hediff = tmpHediffs[0];
			outHediffsToTend.Add(hediff);

			HediffCompProperties_TendDuration tendDurationComp = hediff.def.CompProps<HediffCompProperties_TendDuration>();
			if (tendDurationComp != null && tendDurationComp.tendAllAtOnce)
			{
				for (int j = 0; j < tmpHediffs.Count; j++)
				{
					if (tmpHediffs[j] != hediff && tmpHediffs[j].def == hediff.def)
					{
						outHediffsToTend.Add(tmpHediffs[j]);
					}
				}
			}
			else if (hediff is Hediff_Injury && usingMedicine)
			{
				float totalDamage = hediff.Severity;
				for (int k = 0; k < tmpHediffs.Count; k++)
				{
					if (tmpHediffs[k] != hediff)
					{
						Hediff_Injury hediff_Injury = tmpHediffs[k] as Hediff_Injury;
						if (hediff_Injury != null)
						{
							var severity = hediff_Injury.Severity;
							if (totalDamage + severity <= 20f)
							{
								totalDamage += severity;
								outHediffsToTend.Add(hediff_Injury);
							}
						}
					}
				}
			}
			tmpHediffs.Clear();
		}

		public static void DoFirstAid(Pawn doctor, Pawn patient)
		{
			if (!patient.health.HasHediffsNeedingTend(false))
			{
				return;
			}

			CompLFFirstAidMastery comp = doctor.GetComp<CompLFFirstAidMastery>();

			if (comp == null)
			{
				Log.Warning("JobDriver_LFFirstAid called by no mastery pawn");
				return;
			}
			// The cooldown starts at the moment of tending, whatever the quality turns out to be.
			comp.LastAidTick = Find.TickManager.TicksGame;

			var quality = comp.MasteryQual;

			var building_Bed = patient != null ? patient.CurrentBed() : null;

			if (building_Bed != null)
			{
				quality += building_Bed.GetStatValue(StatDefOf.MedicalTendQualityOffset);
			}

			if (doctor == patient && doctor != null) quality *= 0.7f;

			Room room;

			if ((room = patient.GetRoom(RegionType.Set_Passable)) != null)
			{
				// Example: level 3 gives 0.5, a bed offset of 0.1 makes 0.6, and cleanliness -1
				// gives 1 - 1/6 = 0.833, which lies inside 0.7–1.1, so quality becomes 0.5. Higher
				// levels divide cleanliness by more, so dirt costs them less.
				quality *= Mathf.Clamp(1f + room.GetStat(RoomStatDefOf.Cleanliness) / (comp.MasteryLv * 2),
										0.7f, 1.1f);
			}
			else
			{
				// With no room found, the multiplier is 0.7 + 0.02 × level, for example 0.76 at
				// level 3.
				quality *= 0.7f + 0.02f * comp.MasteryLv;
			}

			// usingMedicine is false, so only the top hediff, or its same-def group, is tended.
			GetOptimalHediffsToTendWithSingleTreatment(patient, false, HediffsToFirstAid);

			for (int i = 0; i < HediffsToFirstAid.Count; i++)
			{
				HediffsToFirstAid[i].Tended(quality, i);
			}

			// Counts guest tending only for player doctors treating a non-prisoner patient of
			// another faction.
			if (doctor != null && doctor.Faction == Faction.OfPlayer && patient.Faction != doctor.Faction && !patient.IsPrisoner && patient.Faction != null)
			{
				patient.mindState.timesGuestTendedToByPlayer++;
			}
			patient.records.Increment(RecordDefOf.TimesTendedTo);
			if (doctor != null)
			{
				doctor.records.Increment(RecordDefOf.TimesTendedOther);
			}
			if (doctor == patient && !doctor.Dead)
			{
				doctor.mindState.Notify_SelfTended();
			}

		}
		public override bool TryMakePreToilReservations(bool errorOnFailed)
		{
			if (!pawn.Reserve(Patient, job, 1, -1, null, errorOnFailed))
			{
				return false;
			}

			CompLFFirstAidMastery comp = pawn.GetComp<CompLFFirstAidMastery>();
			if (comp == null)
			{
				Log.Warning("JobDriver_LFFirstAid called by no mastery pawn");
				return false;
			}
			// tendTick is worked out when the job reserves its target and is saved in ExposeData,
			// so a loaded job keeps its duration.
			tendTick = BaseDuration - 30 * comp.MasteryLv;

			return true;
		}

		protected override IEnumerable<Toil> MakeNewToils()
		{
			this.FailOnDespawnedNullOrForbidden(TargetIndex.A);
			this.FailOn(() => !pawn.health.capacities.CapableOf(PawnCapacityDefOf.Manipulation)
			|| (Faction.OfPlayer.HostileTo(Patient.Faction) && !Patient.Downed && !Patient.IsPrisonerOfColony));

			// The job stays ongoing only while a player-faction doctor has a patient who still
			// needs tending; in any other case it ends as succeeded.
			AddEndCondition(delegate
			{
				if (pawn.Faction == Faction.OfPlayer && Patient.health.HasHediffsNeedingTend(false))
				{
					return JobCondition.Ongoing;
				}
				return JobCondition.Succeeded;
			});

			this.FailOnAggroMentalState(TargetIndex.A);
			// When the job ends, the patient is released from the forced wait.
			AddFinishAction(delegate
			{
				if (Patient != pawn && (Patient.CurJobDef == JobDefOf.Wait_MaintainPosture || Patient.CurJobDef == JobDefOf.Wait))
				{
					Patient.jobs.EndCurrentJob(JobCondition.InterruptForced);
				}
			});
			PathEndMode interactionCell = Patient == pawn ? PathEndMode.OnCell : PathEndMode.Touch;
			Toil gotoToil = Toils_Goto.GotoThing(TargetIndex.A, interactionCell);
			yield return gotoToil;
			yield return Toils_General.Do(delegate
			{
				if (Patient != pawn)
				{
					if (Patient.CurJobDef == JobDefOf.Wait_MaintainPosture || Patient.CurJobDef == JobDefOf.Wait)
					{
						Patient.jobs.EndCurrentJob(JobCondition.InterruptForced);
					}
					// The patient is held still for the whole tending wait so the doctor can keep
					// touching them.
					PawnUtility.ForceWait(Patient, tendTick, null, true);
				}
			});
			yield return ToilEffects.PlaySustainerOrSound(Toils_General.Wait(tendTick).FailOnCannotTouch(TargetIndex.A, interactionCell).WithProgressBarToilDelay(TargetIndex.A), SoundDefOf.Interact_Tend);
			Toil toil = new Toil();
			toil.initAction = delegate
			{
				Pawn pawn3 = toil.actor;
				DoFirstAid(pawn3, Patient);
				// Unless the job is flagged to end after one tend, the jump below loops back to
				// the walk for another round.
				if (toil.actor.CurJob.endAfterTendedOnce)
				{
					pawn3.jobs.EndCurrentJob(JobCondition.Succeeded);
				}
			};
			toil.defaultCompleteMode = ToilCompleteMode.Instant;
			yield return toil;
			yield return Toils_Jump.Jump(gotoToil);
			yield break;
		}
	}
}
