/*
 * Intercepts the start of any job whose driver class sits in the namespace rjw. If the acting pawn
 * or any pawn among the job's first three targets has a def name containing LF, it posts a
 * negative message and gives the acting pawn anesthetic. Unless that leaves the pawn downed, it
 * also puts the pawn on a cooldown and cancels the job.
 */
using System;
using System.Runtime.CompilerServices;
using System.Linq;
using RimWorld;
using Verse;
using HarmonyLib;
using Verse.AI;
namespace LF_HarmonyPatche
{
	[HarmonyPatch(typeof(Pawn_JobTracker), "StartJob", new Type[]
	{
		typeof(Job),
		typeof(JobCondition),
		typeof(ThinkNode),
		typeof(bool),
		typeof(bool),
		typeof(ThinkTreeDef),
		typeof(JobTag?),
		typeof(bool),
		typeof(bool)
	})]
	internal class LFHarmony_AIJobTrackerExceptionPatch
	{
		private static bool Prefix(Pawn_JobTracker __instance, Job newJob, JobCondition lastJobEndCondition = JobCondition.None, ThinkNode jobGiver = null, bool resumeCurJobAfterwards = false, bool cancelBusyStances = true, ThinkTreeDef thinkTree = null, JobTag? tag = null, bool fromQueue = false, bool canReturnCurJobToPool = false)
		{
			if (newJob.def.driverClass.Namespace == "rjw")
			{
				// The acting pawn is a private field of the tracker, so it is read by reflection.
				Pawn pawn = Traverse.Create(__instance).Field("pawn").GetValue<Pawn>();
				Pawn targetA = newJob.targetA.Thing as Pawn;
				Pawn targetB = newJob.targetB.Thing as Pawn;
				Pawn targetC = newJob.targetC.Thing as Pawn;
				// This is a case-sensitive substring test, so LF_Dragonia matches; a target that
				// isn't a pawn is null and is skipped.
				if (pawn.def.defName.Contains("LF") || (targetA != null && targetA.def.defName.Contains("LF")) || (targetB != null && targetB.def.defName.Contains("LF")) || (targetC != null && targetC.def.defName.Contains("LF")))
				{
					Messages.Message("LostForest is incompatible with that.", new LookTargets(pawn), MessageTypeDefOf.NegativeEvent, false);
					// The anesthetic goes through Pawn_HealthTracker.AddHediff, where
					// LFHarmony_DebuffResistance can block it for LF_Dragonia pawns. If the pawn
					// does end up downed, the prefix returns true and StartJob still runs.
					pawn.health.AddHediff(HediffDefOf.Anesthetic, null, null, null);
					if (!pawn.Downed)
					{
						// The cooldown lasts 600 ticks, and returning false skips StartJob
						// entirely.
						pawn.stances.SetStance(new Stance_Cooldown(600, null, null));
						return false;
					}
				}
			}
			return true;
		}
	}
}
