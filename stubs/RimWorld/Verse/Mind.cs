// Part of the plain stand-in for the game host so that the mod can run here: minds, mental states, needs, thoughts, traits, relations.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using RimWorld;
using Verse.AI;

namespace Verse.AI
{
	public class Pawn_MindState
	{
		public Pawn pawn;
		public MentalStateHandler mentalStateHandler;
		public MentalBreaker mentalBreaker = new MentalBreaker();
		public Dictionary<int, int> thinkData = new Dictionary<int, int>();
		public int timesGuestTendedToByPlayer;
		public LocalTargetInfo lastAttackedTarget;
		public int lastSelfTendTick = -1;

		public Pawn_MindState(Pawn pawn)
		{
			this.pawn = pawn;
			mentalStateHandler = new MentalStateHandler(pawn);
		}

		public void Notify_SelfTended() => lastSelfTendTick = Find.TickManager.TicksGame;
	}

	public class MentalState
	{
		public MentalStateDef def;
		public Pawn pawn;
	}

	public class MentalStateHandler
	{
		private Pawn pawn;
		private MentalState curStateInt;

		public MentalStateHandler(Pawn pawn)
		{
			this.pawn = pawn;
		}

		public MentalStateDef CurStateDef => curStateInt?.def;
		public bool InMentalState => curStateInt != null;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool TryStartMentalState(MentalStateDef stateDef, string reason = null, bool forceWake = false, bool causedByMood = false, Pawn otherPawn = null, bool transitionSilently = false)
		{
			// Only death and an existing state stop a start here, and the optional arguments are
			// ignored. The game also asks the state's worker whether the state can occur.
			if (pawn.Dead || InMentalState)
			{
				return false;
			}
			curStateInt = new MentalState { def = stateDef, pawn = pawn };
			pawn.jobs.StopAll();
			return true;
		}

		public void Reset() => curStateInt = null;
	}

	public class MentalBreaker
	{
		public int lastRecoveryTick = -1;

		public void Notify_RecoveredFromMentalState() => lastRecoveryTick = Find.TickManager.TicksGame;
	}
}

namespace RimWorld
{
	using Verse;

	public class Need
	{
		private float curLevelInt = 0.5f;

		public virtual float MaxLevel => 1f;

		public float CurLevel
		{
			get => curLevelInt;
			set => curLevelInt = UnityEngine.Mathf.Clamp(value, 0f, MaxLevel);
		}
	}

	public class Need_Food : Need
	{
	}

	public class Need_Outdoors : Need
	{
	}

	public class Need_Joy : Need
	{
	}

	public class Need_Comfort : Need
	{
		public void ComfortUsed(float comfort) => CurLevel = UnityEngine.Mathf.Max(CurLevel, comfort);
	}

	public class Need_Mood : Need
	{
		public ThoughtHandler thoughts = new ThoughtHandler();
	}

	public class Pawn_NeedsTracker
	{
		public Need_Food food = new Need_Food();
		public Need_Outdoors outdoors;
		public Need_Joy joy;
		public Need_Comfort comfort;
		public Need_Mood mood;

		public Pawn_NeedsTracker(Pawn pawn)
		{
			if (pawn.RaceProps.Humanlike)
			{
				outdoors = new Need_Outdoors();
				joy = new Need_Joy();
				comfort = new Need_Comfort();
				mood = new Need_Mood();
			}
		}
	}

	public class ThoughtHandler
	{
		public MemoryThoughtHandler memories = new MemoryThoughtHandler();
	}

	public class MemoryThoughtHandler
	{
		public readonly List<Thought_Memory> Memories = new List<Thought_Memory>();

		public void TryGainMemory(Thought_Memory newThought, Pawn otherPawn = null)
		{
			// Every thought is appended as a new entry here. The game's version can refuse the
			// thought, and it merges the thought into a matching memory up to the def's stack
			// limit.
			newThought.otherPawn = otherPawn;
			Memories.Add(newThought);
		}
	}

	public class Thought_Memory
	{
		public ThoughtDef def;
		public int forcedStage;
		public Pawn otherPawn;
	}

	public static class ThoughtMaker
	{
		public static Thought_Memory MakeThought(ThoughtDef def, int forcedStage) => new Thought_Memory { def = def, forcedStage = forcedStage };
	}

	public struct ThoughtState
	{
		public bool Active;

		public static implicit operator ThoughtState(bool active) => new ThoughtState { Active = active };
	}

	public abstract class ThoughtWorker
	{
		public ThoughtDef def;

		public ThoughtState CurrentState(Pawn p) => CurrentStateInternal(p);

		protected abstract ThoughtState CurrentStateInternal(Pawn p);
	}

	public class Trait
	{
		public TraitDef def;

		public Trait(TraitDef def)
		{
			this.def = def;
		}
	}

	public class TraitSet
	{
		public List<Trait> allTraits = new List<Trait>();

		public bool HasTrait(TraitDef tDef) => allTraits.Any(t => t.def == tDef);

		public void GainTrait(Trait trait) => allTraits.Add(trait);
	}

	public class Pawn_StoryTracker
	{
		public TraitSet traits = new TraitSet();
	}

	public class DirectPawnRelation
	{
		public PawnRelationDef def;
		public Pawn otherPawn;
	}

	public class Pawn_RelationsTracker
	{
		private Pawn pawn;
		public readonly List<DirectPawnRelation> DirectRelations = new List<DirectPawnRelation>();

		public Pawn_RelationsTracker(Pawn pawn)
		{
			this.pawn = pawn;
		}

		public bool DirectRelationExists(PawnRelationDef def, Pawn otherPawn) => DirectRelations.Any(r => r.def == def && r.otherPawn == otherPawn);

		/// <summary>
		/// The relation is kept on both pawns.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void AddDirectRelation(PawnRelationDef def, Pawn otherPawn)
		{
			DirectRelations.Add(new DirectPawnRelation { def = def, otherPawn = otherPawn });
			// This stub mirrors the relation onto the other pawn for every def. The game adds that
			// entry only for reflexive defs.
			otherPawn.relations.DirectRelations.Add(new DirectPawnRelation { def = def, otherPawn = pawn });
		}
	}

	public static class RelationsUtility
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool TryDevelopBondRelation(Pawn humanlike, Pawn animal, float baseChance)
		{
			if (!Rand.Chance(baseChance) || humanlike.relations.DirectRelationExists(PawnRelationDefOf.Bond, animal))
			{
				return false;
			}
			humanlike.relations.AddDirectRelation(PawnRelationDefOf.Bond, animal);
			return true;
		}
	}
}
