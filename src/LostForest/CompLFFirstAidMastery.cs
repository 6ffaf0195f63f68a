/*
 * Gives a pawn a targeted first-aid ability whose quality, cooldown and icon depend on a mastery
 * tier. PostSpawnSetup caches the parent pawn and picks the tier by finding its def in the
 * CommonData level lists. CompGetGizmosExtra shows a Cancel button while the pawn runs
 * LFJob_FirstAid, and otherwise a targeting button that is disabled during the cooldown. Picking a
 * target runs GetFirstAidAction for the selected pawns and starts the job for the first one that
 * passes. JobDriver_LFFirstAid sets LastAidTick when aid is given, and LastAidTick is the only
 * field saved.
 */
using System;
using System.Collections.Generic;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.AI;
using Verse.Sound;
using System.Linq;

namespace LostForest
{
	/// <summary>
	/// Props class only points the comp def at CompLFFirstAidMastery.
	/// </summary>
	public class CompProperties_LFFirstAidMastery : CompProperties
	{
		public CompProperties_LFFirstAidMastery()
		{
			compClass = typeof(CompLFFirstAidMastery);
		}
	}


	public class CompLFFirstAidMastery : ThingComp
	{
		/// <summary>
		/// Cached parent pawn, assigned in PostSpawnSetup and null before that.
		/// </summary>
		private Pawn Me;
		/// <summary>
		/// Game tick of the last aid given, set by JobDriver_LFFirstAid.DoFirstAid; the cooldown is
		/// counted from it.
		/// </summary>
		public int LastAidTick;

		/// <summary>
		/// These tier fields start at level 1 values and are not saved, so PostSpawnSetup rebuilds
		/// them on every spawn, including after a load.
		/// </summary>
		public int MasteryLv = 1;

		public float MasteryQual = 0.1f;

		public int coolDownTicks = 7200;

		/// <summary>
		/// Cooldown in seconds at 60 ticks per second, used only in the description text: 7200 / 60
		/// = 120.
		/// </summary>
		private int coolDownDisp = 120;

		private Texture2D skillIcon = CommonTex.skill_FirstAid_1_Novice;
		public CompProperties_LFFirstAidMastery Props => (CompProperties_LFFirstAidMastery)props;

		public override void PostExposeData()
		{
			base.PostExposeData();

			Scribe_Values.Look(ref LastAidTick, "LFFirstAid_LastAidTick", -1, true);
		}

		public override IEnumerable<Gizmo> CompGetGizmosExtra()
		{
			foreach (Gizmo item in base.CompGetGizmosExtra())
			{
				yield return item;
			}

			// The gizmos appear only for player-faction pawns that are spawned, alive, not downed
			// and not in an aggressive mental state.
			if (Me.Faction != null && Me.Faction.IsPlayer
				&& Me.Spawned && !Me.Dead && !Me.Downed && !Me.InAggroMentalState)
			{
				if (Me.CurJobDef == LFJobDefOf.LFJob_FirstAid)
				{
					Command_Action command_Action = new Command_Action();
					command_Action.defaultLabel = "DesignatorCancel".Translate();
					command_Action.defaultDesc = "txt_Skill_FirstAid_Desc".Translate(MasteryQual.ToStringPercent("F0"), coolDownDisp.ToString());
					command_Action.icon = CommonTex.skill_FirstAid_Cancel;
					command_Action.action = delegate
					{
						Me.jobs.EndCurrentJob(JobCondition.InterruptOptional);
						SoundDefOf.Designate_Cancel.PlayOneShotOnCamera();
					};

					yield return command_Action;
				}
				else
				{
					Command_Target command_Target = new Command_Target();
					command_Target.defaultLabel = "txt_Skill_FirstAid_Label".Translate();
					command_Target.defaultDesc = "txt_Skill_FirstAid_Desc".Translate(MasteryQual.ToStringPercent("F0"), coolDownDisp.ToString());
					command_Target.targetingParams = new TargetingParameters
					{
						canTargetPawns = true,
						canTargetBuildings = false,
						mapObjectTargetsMustBeAutoAttackable = false,
						validator = delegate (TargetInfo targetInfo)
						{
							Pawn pawn = targetInfo.Thing as Pawn;
							if (pawn != null)
							{
								// A downed raider passes this check, but a standing raider passes
								// only if it is a prisoner of the colony; the target must also
								// need tending and not be in an aggressive mental state.
								return pawn.health.HasHediffsNeedingTend(false)
								&& !pawn.InAggroMentalState
								&& (!(Faction.OfPlayer.HostileTo(pawn.Faction)
								&& !pawn.Downed) || pawn.IsPrisonerOfColony);
							}
							return false;
						}
					};
					command_Target.icon = skillIcon;

					// Example: LastAidTick 1000, coolDownTicks 1800, now 2000 gives 2000 - 1000 -
					// 1800 = -800, so the button is disabled and shows 800 / 60 = 13.3 seconds
					// left.
					var ticksPastCoolDown = Find.TickManager.TicksGame - LastAidTick - coolDownTicks;
					if (ticksPastCoolDown < 0)
					{
						command_Target.disabled = true;
						float secondsLeft = -ticksPastCoolDown / 60f;
						command_Target.disabledReason = "txt_SkillNeedCoolDown".Translate(secondsLeft.ToString("F1"));
					}
					command_Target.action = delegate (Thing target)
					{
						IEnumerable<Pawn> enumerable = Find.Selector.SelectedObjects.Where(delegate (object x)
						{
							Pawn pawn = x as Pawn;
							CompLFFirstAidMastery comp2 = pawn?.GetComp<CompLFFirstAidMastery>();
							// ticksPastCoolDown is captured from the moment the gizmo was built, not
							// recalculated for each selected pawn.
							return pawn != null && comp2 != null && !(ticksPastCoolDown < 0);
						}).Cast<Pawn>();
						// Selected pawns are tried in selection order, and only the first one that
						// GetFirstAidAction accepts starts the job; failure texts are ignored.
						foreach (Pawn item in enumerable)
						{
							var failStr = "";
							Action action = GetFirstAidAction(item, target, out failStr);
							if (action != null)
							{
								action();
								break;
							}
						}
					};

					yield return command_Target;
				}
			}
		}

		/// <summary>
		/// Checks run in this order: comp, cooldown, pawn target, needs tending, reservable,
		/// reachable. The first check that fails sets failStr and the method returns null; if all
		/// pass, it returns a delegate that starts the job.
		/// </summary>
		public static Action GetFirstAidAction(Pawn pawn, LocalTargetInfo target, out string failStr)
		{
			failStr = string.Empty;
			Pawn pawn2 = target.Thing as Pawn;
			CompLFFirstAidMastery comp = pawn.GetComp<CompLFFirstAidMastery>();
			if (comp == null)
			{
				failStr = pawn.LabelShort + "has no FirstAidComp";
			}
			else if ((Find.TickManager.TicksGame - comp.LastAidTick) < comp.coolDownTicks)
			{
				failStr = "FirstAid skill need cooldown";
			}
			else if (pawn2 == null)
			{
				failStr = "non pawn thing cannot be targeted";
			}
			else if (!pawn2.health.HasHediffsNeedingTend())
			{
				failStr = target.Thing.Label + "does not need firstaid";
			}
			else if (!pawn.CanReserve(target))
			{
				failStr = "Reserved".Translate();
			}
			else if (target.IsValid && !pawn.CanReach(target, PathEndMode.Touch, Danger.Deadly))
			{
				failStr = "NoPath".Translate();
			}
			else
			{
				// The job starts only when the caller invokes the delegate, and InterruptOptional
				// ends whatever the pawn was doing.
				return () =>
				{
					Job job = new Job(LFJobDefOf.LFJob_FirstAid, target);
					pawn.jobs.StartJob(job, JobCondition.InterruptOptional, null, false, true, null, tag: JobTag.NoTag);
				};
			}
			return null;
		}

		public override void PostSpawnSetup(bool respawningAfterLoad)
		{
			base.PostSpawnSetup(respawningAfterLoad);

			Me = parent as Pawn;

			// Higher tiers are checked first, so a def found in several lists gets the highest
			// level, and a def in none stays at level 1. Level 4 example: 2700 ticks shows as 45
			// seconds.
			if (CommonData.FirstAidLv5Defs.Any(x => x == Me.def))
			{
				MasteryLv = 5;
				MasteryQual = 0.9f;
				coolDownTicks = 1800;
				coolDownDisp = coolDownTicks / 60;
				skillIcon = CommonTex.skill_FirstAid_5_Master;
			}
			else if (CommonData.FirstAidLv4Defs.Any(x => x == Me.def))
			{
				MasteryLv = 4;
				MasteryQual = 0.7f;
				coolDownTicks = 2700;
				coolDownDisp = coolDownTicks / 60;
				skillIcon = CommonTex.skill_FirstAid_4_Expert;
			}
			else if (CommonData.FirstAidLv3Defs.Any(x => x == Me.def))
			{
				MasteryLv = 3;
				MasteryQual = 0.5f;
				coolDownTicks = 3600;
				coolDownDisp = coolDownTicks / 60;
				skillIcon = CommonTex.skill_FirstAid_3_Adept;
			}
			else if (CommonData.FirstAidLv2Defs.Any(x => x == Me.def))
			{
				MasteryLv = 2;
				MasteryQual = 0.3f;
				coolDownTicks = 5400;
				coolDownDisp = coolDownTicks / 60;
				skillIcon = CommonTex.skill_FirstAid_2_Apprentice;
			}
		}
	}
}
