// Part of the plain stand-in for the game host so that the mod can run here: the game's rules and helpers that the mod calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;
using Verse;
using Verse.AI;

namespace RimWorld
{
	public enum PawnPosture
	{
		Standing,
		LayingOnGroundFaceUp,
		LayingOnGroundNormal,
		LayingInBed
	}

	public enum JoyTickFullJoyAction
	{
		None,
		EndJob
	}

	public static class StatExtension
	{
		public static float GetStatValue(this Thing thing, StatDef stat, bool applyPostProcess = true) => thing.def.GetStatValueAbstract(stat);
	}

	public struct StatRequest
	{
	}

	public abstract class StatPart
	{
		public abstract void TransformValue(StatRequest req, ref float val);

		public abstract string ExplanationPart(StatRequest req);
	}

	public abstract class JobDriver_VisitJoyThing : JobDriver
	{
		protected abstract void WaitTickAction();
	}

	public static class TameUtility
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool CanTame(Pawn pawn) => pawn.RaceProps.Animal && pawn.Faction == null && !pawn.Dead;
	}

	public static class MassUtility
	{
		/// <summary>
		/// 35 kg for each unit of body size.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static float Capacity(Pawn p, StringBuilder explanation = null)
		{
			float capacity = p.BodySize * 35f;
			if (explanation != null)
			{
				explanation.Append("  - " + p.LabelShortCap + ": " + capacity.ToString("F1") + " kg");
			}
			return capacity;
		}
	}

	public static class ForagedFoodPerDayCalculator
	{
		/// <summary>
		/// Every pawn on its feet forages by its body size and the biome's forageability each day; a day has 8 intervals.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static float GetForagedFoodCountPerInterval(List<Pawn> pawns, BiomeDef biome, Faction faction, StringBuilder explanation = null)
		{
			float forageability = biome.forageability;
			float foodCount = pawns.Sum(p => p.Downed ? 0f : p.BodySize) * forageability;
			bool anyForage = foodCount > 0f;
			float foodPerDay = foodCount;
			foodCount /= 8f;
			if (explanation != null && anyForage)
			{
				explanation.AppendLine();
				explanation.Append("ForagedFoodPerDay".Translate(foodPerDay.ToString("0.##")));
			}
			return foodCount;
		}
	}

	public static class InfestationCellFinder
	{
		/// <summary>
		/// An infestation may come where a roof covers a cell that can be stood on.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static float GetScoreAt(IntVec3 cell, Map map) => cell.InBounds(map) && cell.Roofed(map) && !cell.Impassable(map) ? 1f : 0f;
	}

	public static class SelfDefenseUtility
	{
		/// <summary>
		/// A pawn flees from a hostile pawn on its feet or a hostile launcher's projectile, within 8 cells when asked.
		/// </summary>
		public static bool ShouldFleeFrom(Thing t, Pawn pawn, bool checkDistance, bool checkLOS)
		{
			if (t == null || t == pawn || (checkDistance && !t.Position.InHorDistOf(pawn.Position, 8f)))
			{
				return false;
			}
			if (t is Projectile projectile)
			{
				return projectile.Launcher != null && projectile.Launcher.HostileTo(pawn);
			}
			return t is Pawn threat && !threat.Dead && !threat.Downed && threat.HostileTo(pawn);
		}

		public static bool ShouldStartFleeing(Pawn pawn) => pawn.Map.attackTargetsCache.GetPotentialTargetsFor(pawn).Any(t => ShouldFleeFrom(t.Thing, pawn, true, false));
	}

	public static class CellFinderLoose
	{
		/// <summary>
		/// The cell distance away from the threats' centre, straight through the pawn, kept on the map.
		/// </summary>
		public static IntVec3 GetFleeDest(Pawn pawn, List<Thing> threats, float distance = 23f)
		{
			List<Thing> real = threats.Where(t => t != null && t.Spawned && t.Map == pawn.Map).ToList();
			if (real.Count == 0)
			{
				return pawn.Position;
			}
			float cx = (float)real.Average(t => t.Position.x);
			float cz = (float)real.Average(t => t.Position.z);
			Vector3 away = new Vector3(pawn.Position.x - cx, 0f, pawn.Position.z - cz);
			if (away.magnitude < 0.01f)
			{
				away = new Vector3(1f, 0f, 0f);
			}
			away *= distance / away.magnitude;
			int x = Mathf.RoundToInt(Mathf.Clamp(pawn.Position.x + away.x, 0f, pawn.Map.Size.x - 1));
			int z = Mathf.RoundToInt(Mathf.Clamp(pawn.Position.z + away.z, 0f, pawn.Map.Size.z - 1));
			return new IntVec3(x, 0, z);
		}
	}

	public static class RCellFinder
	{
		public static bool TryFindRandomCellInRegionUnforbidden(Region reg, Pawn pawnToAllow, Predicate<IntVec3> validator, out IntVec3 result)
		{
			result = IntVec3.Invalid;
			if (reg == null || reg.IsForbiddenEntirely(pawnToAllow))
			{
				return false;
			}
			List<IntVec3> cells = reg.Cells.Where(c => validator == null || validator(c)).ToList();
			if (cells.Count == 0)
			{
				return false;
			}
			result = cells.RandomElement();
			return true;
		}
	}

	public static class MoteMaker
	{
		public static readonly List<string> ThrownTexts = new List<string>();

		public static void ThrowText(Vector3 loc, Map map, string text, Color color, float timeBeforeStartFadeout = -1f)
		{
			ThrownTexts.Add(text);
			MoteText mote = (MoteText)ThingMaker.MakeThing(ThingDefOf.Mote_Text);
			mote.exactPosition = loc;
			mote.text = text;
			GenSpawn.Spawn(mote, loc.ToIntVec3(), map);
		}

		public static void MakeColonistActionOverlay(Pawn pawn, ThingDef moteDef)
		{
			Mote mote = (Mote)ThingMaker.MakeThing(moteDef);
			mote.exactPosition = pawn.DrawPos;
			GenSpawn.Spawn(mote, pawn.Position, pawn.Map);
		}
	}

	public static class JoyUtility
	{
		public static bool EnjoyableOutsideNow(Pawn pawn, StringBuilder outFailReason = null)
		{
			float t = pawn.Map.mapTemperature.OutdoorTemp;
			return t >= pawn.GetStatValue(StatDefOf.ComfyTemperatureMin) && t <= pawn.GetStatValue(StatDefOf.ComfyTemperatureMax);
		}

		/// <summary>
		/// Joy grows by 0.00036 a tick times the factor; full joy ends the job when asked.
		/// </summary>
		public static void JoyTickCheckEnd(Pawn pawn, JoyTickFullJoyAction fullJoyAction = JoyTickFullJoyAction.EndJob, float extraJoyGainFactor = 1f, Building joySource = null)
		{
			Need_Joy joy = pawn.needs.joy;
			joy.CurLevel += 0.00036f * extraJoyGainFactor;
			if (joy.CurLevel >= joy.MaxLevel && fullJoyAction == JoyTickFullJoyAction.EndJob)
			{
				pawn.jobs.EndCurrentJob(JobCondition.Succeeded);
			}
		}

		/// <summary>
		/// Only a room that is a recreation room gives a thought, and the one room of this plain world is none.
		/// </summary>
		public static void TryGainRecRoomThought(Pawn pawn)
		{
		}
	}

	public class JoyGiver
	{
		public JoyGiverDef def;

		public virtual Job TryGiveJob(Pawn pawn) => null;
	}

	/// <summary>
	/// A pawn short of joy tries the joy givers in random order.
	/// </summary>
	public class JobGiver_GetJoy : ThinkNode_JobGiver
	{
		protected override Job TryGiveJob(Pawn pawn)
		{
			if (pawn.needs.joy == null || pawn.needs.joy.CurLevel >= 0.9f)
			{
				return null;
			}
			foreach (JoyGiverDef giver in DefDatabase<JoyGiverDef>.AllDefs.OrderBy(_ => Rand.Value))
			{
				Job job = giver.Worker.TryGiveJob(pawn);
				if (job != null)
				{
					return job;
				}
			}
			return null;
		}
	}

	public static class PawnUtility
	{
		public static void ForceWait(Pawn pawn, int ticks, Thing faceTarget = null, bool maintainPosture = false)
		{
			Job job = new Job(maintainPosture ? JobDefOf.Wait_MaintainPosture : JobDefOf.Wait, faceTarget) { expiryInterval = ticks };
			pawn.jobs.StartJob(job, JobCondition.InterruptForced, null, true);
		}

		public static void GainComfortFromCellIfPossible(Pawn p, bool chairsOnly = false)
		{
			foreach (Thing thing in p.Position.GetThingList(p.Map).ToList())
			{
				GainComfortFromThingIfPossible(p, thing);
			}
		}

		public static void GainComfortFromThingIfPossible(Pawn p, Thing from)
		{
			if (from != null && from != p)
			{
				p.needs.comfort?.ComfortUsed(from.GetStatValue(StatDefOf.Comfort));
			}
		}

		/// <summary>
		/// A pawn can be talked to when it is on its feet, awake, sane and in a job that may be interrupted.
		/// </summary>
		public static bool CanCasuallyInteractNow(this Pawn p, bool twoWayInteraction = false) => p.Spawned && !p.Dead && !p.Downed && !p.InMentalState && p.Awake() && (p.CurJob == null || p.CurJob.def.casualInterruptible);

		public static bool ShouldSendNotificationAbout(this Pawn p) => p.Faction == Faction.OfPlayer || p.HostFaction == Faction.OfPlayer;
	}

	public static class HealthAIUtility
	{
		public static bool ShouldSeekMedicalRest(Pawn pawn) => pawn.Downed || pawn.health.HasHediffsNeedingTend() || pawn.health.hediffSet.HasTendedAndHealingInjury();
	}

	public enum Season
	{
		Undefined,
		Spring,
		Summer,
		Fall,
		Winter,
		PermanentSummer,
		PermanentWinter
	}

	public enum Quadrum
	{
		Aprimay,
		Jugust,
		Septober,
		Decembary
	}

	public static class GenDate
	{
		public const int TicksPerQuadrum = 900000;

		/// <summary>
		/// Quadrums follow one another from longitude's offset; seasons are opposite south of the equator.
		/// </summary>
		public static Quadrum Quadrum(long absTicks, float longitude)
		{
			long shifted = absTicks + (long)(longitude / 360f * 60000f);
			return (Quadrum)(int)(((shifted / TicksPerQuadrum) % 4 + 4) % 4);
		}

		public static Season Season(long absTicks, Vector2 longLat)
		{
			int q = (int)Quadrum(absTicks, longLat.x);
			if (longLat.y < 0f)
			{
				q = (q + 2) % 4;
			}
			return (Season)(q + 1);
		}
	}

	public static class SeasonUtility
	{
		public static string LabelCap(this Season season) => ("Season_" + season).Translate();

		public static string Label(this Quadrum quadrum) => ("Quadrum_" + quadrum).Translate();
	}

	public static class GenLocalDate
	{
		public static float DayPercent(Thing thing) => DayPercent(thing.Map);

		public static float DayPercent(Map map) => Find.TickManager.TicksAbs % 60000 / 60000f;
	}

	public static class GenCelestial
	{
		/// <summary>
		/// Full glow from 9 h to 15 h, falling off straight to none before 3 h and after 21 h.
		/// </summary>
		public static float CurCelestialSunGlow(Map map) => Mathf.Clamp01(1.5f - Mathf.Abs(GenLocalDate.DayPercent(map) - 0.5f) * 4f);
	}
}
