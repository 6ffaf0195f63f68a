// Part of the plain stand-in for the game host so that the mod can run here: jobs, drivers, toils, think trees, pathing, reservations.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using RimWorld;
using UnityEngine;
using Verse.Sound;

namespace Verse.AI
{
	public enum JobCondition
	{
		None,
		Ongoing,
		Succeeded,
		Incompletable,
		InterruptOptional,
		InterruptForced
	}

	public enum JobTag
	{
		NoTag,
		Misc
	}

	public enum TargetIndex
	{
		A,
		B,
		C
	}

	public enum ToilCompleteMode
	{
		Instant,
		PatherArrival,
		Delay,
		Never
	}

	public class Job
	{
		public JobDef def;
		public LocalTargetInfo targetA = LocalTargetInfo.Invalid;
		public LocalTargetInfo targetB = LocalTargetInfo.Invalid;
		public LocalTargetInfo targetC = LocalTargetInfo.Invalid;
		public int expiryInterval = -1;
		public bool endAfterTendedOnce;

		public Job(JobDef def)
		{
			this.def = def;
		}

		public Job(JobDef def, LocalTargetInfo targetA) : this(def)
		{
			this.targetA = targetA;
		}

		public Job(JobDef def, LocalTargetInfo targetA, LocalTargetInfo targetB) : this(def, targetA)
		{
			this.targetB = targetB;
		}

		public LocalTargetInfo GetTarget(TargetIndex ind) => ind == TargetIndex.A ? targetA : ind == TargetIndex.B ? targetB : ind == TargetIndex.C ? targetC : LocalTargetInfo.Invalid;

		public JobDriver MakeDriver(Pawn driverPawn)
		{
			JobDriver driver = (JobDriver)Activator.CreateInstance(def.driverClass);
			driver.pawn = driverPawn;
			driver.job = this;
			return driver;
		}

		public override string ToString() => def.defName;
	}

	public interface IJobEndable
	{
		Pawn GetActor();

		void AddEndCondition(Func<JobCondition> newEndCondition);
	}

	public class Toil : IJobEndable
	{
		public Pawn actor;
		public Action initAction;
		public Action tickAction;
		public List<Func<JobCondition>> endConditions = new List<Func<JobCondition>>();
		public List<Action> finishActions = new List<Action>();
		public ToilCompleteMode defaultCompleteMode = ToilCompleteMode.Instant;
		public int defaultDuration;
		public bool atomicWithPrevious;
		public Func<SkillDef> activeSkill;

		public Pawn GetActor() => actor;

		public void AddEndCondition(Func<JobCondition> newEndCondition) => endConditions.Add(newEndCondition);

		public void AddFailCondition(Func<bool> newFailCondition) => endConditions.Add(() => newFailCondition() ? JobCondition.Incompletable : JobCondition.Ongoing);

		public void AddFinishAction(Action newAct) => finishActions.Add(newAct);

		public void AddPreInitAction(Action newAct)
		{
			Action init = initAction;
			initAction = () =>
			{
				newAct();
				init?.Invoke();
			};
		}
	}

	/// <summary>
	/// Runs its toils as the game does: each tick checks the end conditions, runs the current toil's tick action and
	/// its complete mode; instant toils follow one another at once; ending runs the finish actions.
	/// </summary>
	public abstract class JobDriver : IExposable, IJobEndable
	{
		public Pawn pawn;
		public Job job;
		public int startTick;
		private readonly List<Toil> toils = new List<Toil>();
		private readonly List<Func<JobCondition>> globalEndConditions = new List<Func<JobCondition>>();
		private readonly List<Action> globalFinishActions = new List<Action>();
		private int curToilIndex = -1;
		private int ticksLeftThisToil;
		private int nextToilIndex = -1;
		public bool ended;

		public Map Map => pawn.Map;
		public Toil CurToil => curToilIndex >= 0 && curToilIndex < toils.Count ? toils[curToilIndex] : null;

		public abstract bool TryMakePreToilReservations(bool errorOnFailed);

		protected abstract IEnumerable<Toil> MakeNewToils();

		public virtual string GetReport() => job.def.reportString;

		public virtual void ExposeData()
		{
			Scribe_Values.Look(ref curToilIndex, "curToilIndex");
			Scribe_Values.Look(ref ticksLeftThisToil, "ticksLeftThisToil");
			Scribe_Values.Look(ref startTick, "startTick");
		}

		public Pawn GetActor() => pawn;

		public void AddEndCondition(Func<JobCondition> newEndCondition) => globalEndConditions.Add(newEndCondition);

		public void AddFailCondition(Func<bool> newFailCondition) => globalEndConditions.Add(() => newFailCondition() ? JobCondition.Incompletable : JobCondition.Ongoing);

		public void AddFinishAction(Action newAct) => globalFinishActions.Add(newAct);

		public void EndJobWith(JobCondition condition)
		{
			if (!ended)
			{
				pawn.jobs.EndCurrentJob(condition);
			}
		}

		public void SetupToils()
		{
			foreach (Toil toil in MakeNewToils())
			{
				toil.actor = pawn;
				toils.Add(toil);
			}
		}

		public void JumpToToil(Toil to)
		{
			nextToilIndex = toils.IndexOf(to);
			ReadyForNextToil();
		}

		/// <summary>
		/// Ends the current toil and starts the next, going on at once through instant toils.
		/// </summary>
		public void ReadyForNextToil()
		{
			do
			{
				CurToil?.finishActions.ForEach(a => a());
				if (ended)
				{
					return;
				}
				curToilIndex = nextToilIndex >= 0 ? nextToilIndex : curToilIndex + 1;
				nextToilIndex = -1;
				Toil toil = CurToil;
				if (toil == null)
				{
					EndJobWith(JobCondition.Succeeded);
					return;
				}
				ticksLeftThisToil = toil.defaultDuration;
				toil.initAction?.Invoke();
				if (ended || CurToil != toil || toil.defaultCompleteMode != ToilCompleteMode.Instant)
				{
					return;
				}
			}
			while (!ended);
		}

		public void DriverTick()
		{
			Toil toil = CurToil;
			if (toil == null || CheckEnded(toil))
			{
				return;
			}
			toil.tickAction?.Invoke();
			if (ended || CurToil != toil)
			{
				return;
			}
			if (toil.defaultCompleteMode == ToilCompleteMode.Delay && --ticksLeftThisToil <= 0)
			{
				ReadyForNextToil();
			}
			else if (toil.defaultCompleteMode == ToilCompleteMode.PatherArrival && !pawn.pather.Moving)
			{
				ReadyForNextToil();
			}
		}

		private bool CheckEnded(Toil toil)
		{
			foreach (Func<JobCondition> condition in globalEndConditions.Concat(toil.endConditions).ToList())
			{
				JobCondition result = condition();
				if (result != JobCondition.Ongoing)
				{
					EndJobWith(result);
					return true;
				}
			}
			return false;
		}

		public void Cleanup(JobCondition condition)
		{
			ended = true;
			CurToil?.finishActions.ForEach(a => a());
			globalFinishActions.ForEach(a => a());
		}
	}

	public class JobDriver_Wait : JobDriver
	{
		public override bool TryMakePreToilReservations(bool errorOnFailed) => true;

		protected override IEnumerable<Toil> MakeNewToils()
		{
			yield return new Toil
			{
				defaultCompleteMode = job.expiryInterval > 0 ? ToilCompleteMode.Delay : ToilCompleteMode.Never,
				defaultDuration = job.expiryInterval
			};
		}
	}

	public class Pawn_JobTracker
	{
		private Pawn pawn;
		public Job curJob;
		public JobDriver curDriver;
		public PawnPosture posture;
		private int ticksUntilThink;

		public Pawn_JobTracker(Pawn pawn)
		{
			this.pawn = pawn;
		}

		/// <summary>
		/// Ends the current job, makes the new job's driver, makes its reservations and starts its first toil. A wait that
		/// maintains posture keeps the pawn's posture when it starts and when it ends.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void StartJob(Job newJob, JobCondition lastJobEndCondition = JobCondition.None, ThinkNode jobGiver = null, bool resumeCurJobAfterwards = false, bool cancelBusyStances = true, ThinkTreeDef thinkTree = null, JobTag? tag = null, bool fromQueue = false, bool canReturnCurJobToPool = false)
		{
			PawnPosture keptPosture = posture;
			if (curJob != null)
			{
				EndCurrentJob(lastJobEndCondition == JobCondition.None ? JobCondition.InterruptForced : lastJobEndCondition, false);
			}
			if (newJob.def == JobDefOf.Wait_MaintainPosture)
			{
				posture = keptPosture;
			}
			if (cancelBusyStances && pawn.stances.curStance is Stance_Busy)
			{
				pawn.stances.SetStance(new Stance_Mobile());
			}
			JobDriver driver = newJob.MakeDriver(pawn);
			driver.startTick = Find.TickManager.TicksGame;
			curJob = newJob;
			curDriver = driver;
			if (!driver.TryMakePreToilReservations(false))
			{
				EndCurrentJob(JobCondition.Incompletable);
				return;
			}
			driver.SetupToils();
			driver.ReadyForNextToil();
		}

		public void EndCurrentJob(JobCondition condition, bool startNewJob = true, bool canReturnToPool = true)
		{
			JobDriver driver = curDriver;
			if (driver == null)
			{
				return;
			}
			if (curJob.def != JobDefOf.Wait_MaintainPosture)
			{
				posture = PawnPosture.Standing;
			}
			curJob = null;
			curDriver = null;
			pawn.pather.StopDead();
			driver.Cleanup(condition);
			pawn.Map?.reservationManager.ReleaseAllClaimedBy(pawn);
			// startNewJob is ignored here: with ticksUntilThink at 0, the next JobTrackerTick
			// takes it to -1 and thinks then, where the game looks for a new job at once.
			ticksUntilThink = 0;
		}

		public void StopAll(bool ifLayingKeepLaying = false, bool canReturnToPool = true) => EndCurrentJob(JobCondition.InterruptForced, false);

		/// <summary>
		/// A pawn with no job asks its race's main think tree for one, and waits a while when it gets none.
		/// </summary>
		public void JobTrackerTick()
		{
			if (curDriver != null)
			{
				curDriver.DriverTick();
				return;
			}
			if (--ticksUntilThink > 0 || !pawn.Spawned || pawn.Downed || pawn.InMentalState)
			{
				return;
			}
			// An idle pawn that gets no job waits 60 ticks before thinking again; the game tries
			// for a job on each tick the pawn is idle.
			ticksUntilThink = 60;
			ThinkNode root = pawn.RaceProps.thinkTreeMain?.thinkRoot;
			ThinkResult result = root?.TryIssueJobPackage(pawn, default(JobIssueParams)) ?? ThinkResult.NoJob;
			if (result.IsValid)
			{
				StartJob(result.Job, JobCondition.None, result.SourceNode, false, true, pawn.RaceProps.thinkTreeMain);
			}
		}
	}

	public struct JobIssueParams
	{
	}

	public struct ThinkResult
	{
		public Job Job;
		public ThinkNode SourceNode;

		public ThinkResult(Job job, ThinkNode sourceNode)
		{
			Job = job;
			SourceNode = sourceNode;
		}

		public bool IsValid => Job != null;
		public static ThinkResult NoJob => new ThinkResult(null, null);
	}

	public abstract class ThinkNode
	{
		private static int nextSaveKey = 1;
		public List<ThinkNode> subNodes = new List<ThinkNode>();
		private readonly int uniqueSaveKeyInt = nextSaveKey++;

		public int UniqueSaveKey => uniqueSaveKeyInt;

		public abstract ThinkResult TryIssueJobPackage(Pawn pawn, JobIssueParams jobParams);

		public virtual ThinkNode DeepCopy(bool resolve = true)
		{
			ThinkNode copy = (ThinkNode)Activator.CreateInstance(GetType());
			copy.subNodes = subNodes.Select(n => n.DeepCopy(resolve)).ToList();
			return copy;
		}
	}

	public class ThinkNode_Priority : ThinkNode
	{
		public override ThinkResult TryIssueJobPackage(Pawn pawn, JobIssueParams jobParams)
		{
			foreach (ThinkNode node in subNodes)
			{
				ThinkResult result = node.TryIssueJobPackage(pawn, jobParams);
				if (result.IsValid)
				{
					return result;
				}
			}
			return ThinkResult.NoJob;
		}
	}

	public abstract class ThinkNode_JobGiver : ThinkNode
	{
		protected abstract Job TryGiveJob(Pawn pawn);

		public override ThinkResult TryIssueJobPackage(Pawn pawn, JobIssueParams jobParams)
		{
			Job job = TryGiveJob(pawn);
			return job == null ? ThinkResult.NoJob : new ThinkResult(job, this);
		}
	}

	public static class ToilFailConditions
	{
		public static T FailOn<T>(this T f, Func<bool> condition) where T : IJobEndable
		{
			f.AddEndCondition(() => condition() ? JobCondition.Incompletable : JobCondition.Ongoing);
			return f;
		}

		private static Thing TargetThing(IJobEndable f, TargetIndex ind) => f.GetActor().jobs.curJob?.GetTarget(ind).Thing;

		public static T FailOnDespawnedNullOrForbidden<T>(this T f, TargetIndex ind) where T : IJobEndable => f.FailOn(() =>
		{
			Thing t = TargetThing(f, ind);
			return t == null || !t.Spawned || t.IsForbidden(f.GetActor());
		});

		public static T FailOnDestroyedNullOrForbidden<T>(this T f, TargetIndex ind) where T : IJobEndable => f.FailOn(() =>
		{
			Thing t = TargetThing(f, ind);
			return t == null || t.Destroyed || t.IsForbidden(f.GetActor());
		});

		public static T FailOnDowned<T>(this T f, TargetIndex ind) where T : IJobEndable => f.FailOn(() => TargetThing(f, ind) is Pawn p && p.Downed);

		public static T FailOnAggroMentalState<T>(this T f, TargetIndex ind) where T : IJobEndable => f.FailOn(() => TargetThing(f, ind) is Pawn p && p.InAggroMentalState);

		public static T FailOnNotCasualInterruptible<T>(this T f, TargetIndex ind) where T : IJobEndable => f.FailOn(() => TargetThing(f, ind) is Pawn p && p.CurJob != null && !p.CurJob.def.casualInterruptible);

		public static T FailOnBurningImmobile<T>(this T f, TargetIndex ind) where T : IJobEndable => f.FailOn(() =>
		{
			Thing t = TargetThing(f, ind);
			return t != null && t.Spawned && t.Position.GetThingList(t.Map).Any(x => x is Fire);
		});

		public static Toil FailOnCannotTouch(this Toil toil, TargetIndex ind, PathEndMode peMode)
		{
			toil.AddFailCondition(() => !toil.actor.pather.Touching(toil.actor.jobs.curJob.GetTarget(ind), peMode));
			return toil;
		}
	}

	/// <summary>
	/// Records the progress bars, effecters and sounds that toils start.
	/// </summary>
	public static class ToilEffects
	{
		public static readonly List<LocalTargetInfo> ProgressBars = new List<LocalTargetInfo>();
		public static readonly List<EffecterDef> Effecters = new List<EffecterDef>();

		public static Toil WithProgressBarToilDelay(this Toil toil, TargetIndex ind, bool interpolateBetweenActorAndTarget = false, float offsetZ = -0.5f)
		{
			toil.AddPreInitAction(() => ProgressBars.Add(toil.actor.jobs.curJob.GetTarget(ind)));
			return toil;
		}

		public static Toil PlaySustainerOrSound(this Toil toil, SoundDef soundDef)
		{
			// Always plays a one-shot sound; the game starts a sustainer when the sound def
			// sustains.
			toil.AddPreInitAction(() => soundDef.PlayOneShot(toil.actor));
			return toil;
		}

		public static Toil WithEffect(this Toil toil, EffecterDef effectDef, TargetIndex ind)
		{
			toil.AddPreInitAction(() => Effecters.Add(effectDef));
			return toil;
		}
	}

	public static class Toils_General
	{
		public static Toil Do(Action action) => new Toil { initAction = action, defaultCompleteMode = ToilCompleteMode.Instant };

		public static Toil Wait(int ticks) => new Toil { defaultCompleteMode = ToilCompleteMode.Delay, defaultDuration = ticks };
	}

	public static class Toils_Goto
	{
		public static Toil GotoThing(TargetIndex ind, PathEndMode peMode)
		{
			Toil toil = new Toil { defaultCompleteMode = ToilCompleteMode.PatherArrival };
			toil.initAction = () => toil.actor.pather.StartPath(toil.actor.jobs.curJob.GetTarget(ind), peMode);
			toil.FailOn(() => toil.actor.jobs.curJob.GetTarget(ind).Thing is Thing t && !t.Spawned);
			return toil;
		}

		public static Toil GotoCell(TargetIndex ind, PathEndMode peMode)
		{
			Toil toil = new Toil { defaultCompleteMode = ToilCompleteMode.PatherArrival };
			toil.initAction = () => toil.actor.pather.StartPath(toil.actor.jobs.curJob.GetTarget(ind).Cell, peMode);
			return toil;
		}
	}

	public static class Toils_Jump
	{
		public static Toil Jump(Toil jumpTarget)
		{
			Toil toil = new Toil { defaultCompleteMode = ToilCompleteMode.Instant };
			toil.initAction = () => toil.actor.jobs.curDriver.JumpToToil(jumpTarget);
			return toil;
		}
	}

	public static class Toils_Reserve
	{
		public static Toil Reserve(TargetIndex ind, int maxPawns = 1, int stackCount = -1, ReservationLayerDef layer = null)
		{
			Toil toil = new Toil { defaultCompleteMode = ToilCompleteMode.Instant };
			toil.initAction = () =>
			{
				if (!toil.actor.Reserve(toil.actor.jobs.curJob.GetTarget(ind), toil.actor.jobs.curJob, maxPawns, stackCount, layer))
				{
					toil.actor.jobs.EndCurrentJob(JobCondition.Incompletable);
				}
			};
			return toil;
		}
	}

	public static class Toils_Interpersonal
	{
		public static Toil GotoInteractablePosition(TargetIndex target) => Toils_Goto.GotoThing(target, PathEndMode.Touch);
	}

	/// <summary>
	/// Moves its pawn one cell a tick straight toward its destination; every cell is reachable.
	/// </summary>
	public class Pawn_PathFollower
	{
		private Pawn pawn;
		private LocalTargetInfo destination = LocalTargetInfo.Invalid;
		private PathEndMode peMode;
		private bool moving;

		public Pawn_PathFollower(Pawn pawn)
		{
			this.pawn = pawn;
		}

		public bool Moving => moving;

		public void StartPath(LocalTargetInfo dest, PathEndMode peMode)
		{
			destination = dest;
			this.peMode = peMode;
			moving = !Touching(dest, peMode);
		}

		public void StopDead() => moving = false;

		public bool Touching(LocalTargetInfo dest, PathEndMode mode)
		{
			IntVec3 cell = dest.Cell;
			if (mode == PathEndMode.OnCell || dest.Thing == pawn)
			{
				return pawn.Position == cell;
			}
			return Math.Abs(pawn.Position.x - cell.x) <= 1 && Math.Abs(pawn.Position.z - cell.z) <= 1;
		}

		public void PatherTick()
		{
			if (!moving || !pawn.Spawned)
			{
				return;
			}
			IntVec3 cell = destination.Cell;
			IntVec3 pos = pawn.Position;
			pawn.Position = new IntVec3(pos.x + Math.Sign(cell.x - pos.x), 0, pos.z + Math.Sign(cell.z - pos.z));
			moving = !Touching(destination, peMode);
		}
	}

	public class ReservationLayerDef : Def
	{
	}

	public class ReservationManager
	{
		private class Reservation
		{
			public Pawn claimant;
			public Job job;
			public LocalTargetInfo target;
		}

		private readonly List<Reservation> reservations = new List<Reservation>();

		public bool CanReserve(Pawn claimant, LocalTargetInfo target, int maxPawns = 1, bool ignoreOtherReservations = false)
		{
			return target.IsValid && (ignoreOtherReservations || reservations.Count(r => r.target == target && r.claimant != claimant) < maxPawns);
		}

		public bool Reserve(Pawn claimant, Job job, LocalTargetInfo target, int maxPawns = 1, bool errorOnFailed = true)
		{
			if (!CanReserve(claimant, target, maxPawns))
			{
				if (errorOnFailed)
				{
					Log.Error(claimant + " can't reserve " + target + ": another pawn holds it.");
				}
				return false;
			}
			reservations.Add(new Reservation { claimant = claimant, job = job, target = target });
			return true;
		}

		public void ReleaseAllClaimedBy(Pawn claimant) => reservations.RemoveAll(r => r.claimant == claimant);
	}

	public class PawnDestinationReservationManager
	{
		public readonly Dictionary<Pawn, IntVec3> reserved = new Dictionary<Pawn, IntVec3>();

		public void Reserve(Pawn p, Job job, IntVec3 loc) => reserved[p] = loc;
	}

	public static class ReservationUtility
	{
		/// <summary>
		/// stackCount and layer are dropped here, and in Reserve below too; the game's reservations
		/// count stacks and keep layers apart.
		/// </summary>
		public static bool CanReserve(this Pawn p, LocalTargetInfo target, int maxPawns = 1, int stackCount = -1, ReservationLayerDef layer = null, bool ignoreOtherReservations = false)
		{
			return p.Spawned && p.Map.reservationManager.CanReserve(p, target, maxPawns, ignoreOtherReservations);
		}

		public static bool Reserve(this Pawn p, LocalTargetInfo target, Job job, int maxPawns = 1, int stackCount = -1, ReservationLayerDef layer = null, bool errorOnFailed = true)
		{
			return p.Spawned && p.Map.reservationManager.Reserve(p, job, target, maxPawns, errorOnFailed);
		}

		public static bool CanReserveAndReach(this Pawn p, LocalTargetInfo target, PathEndMode peMode, Danger maxDanger, int maxPawns = 1, int stackCount = -1, ReservationLayerDef layer = null, bool ignoreOtherReservations = false)
		{
			return p.CanReach(target, peMode, maxDanger) && p.CanReserve(target, maxPawns, stackCount, layer, ignoreOtherReservations);
		}
	}

	public static class ReachabilityUtility
	{
		/// <summary>
		/// A cell is reached on it (OnCell) or next to it, when it or a neighbour can be stood on.
		/// </summary>
		public static bool CanReach(this Pawn pawn, LocalTargetInfo dest, PathEndMode peMode, Danger maxDanger, bool canBash = false, TraverseMode mode = TraverseMode.ByPawn)
		{
			// No path is searched here, so walls between pawn and target don't matter, and
			// maxDanger, canBash and mode are ignored; the game runs a reachability search.
			if (!pawn.Spawned || !dest.IsValid || (dest.HasThing && dest.Thing.Map != pawn.Map))
			{
				return false;
			}
			Map map = pawn.Map;
			IntVec3 cell = dest.Cell;
			if (!cell.InBounds(map))
			{
				return false;
			}
			if (peMode == PathEndMode.OnCell)
			{
				return !cell.Impassable(map);
			}
			return GenAdj.CellsAdjacent8Way(cell).Concat(new[] { cell }).Any(c => c.InBounds(map) && !c.Impassable(map));
		}
	}
}
