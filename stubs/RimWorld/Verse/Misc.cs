// Part of the plain stand-in for the game host so that the mod can run here: verbs, lords, attack targets and debug helpers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using RimWorld;
using Verse.AI;

namespace Verse
{
	public enum VerbCategory
	{
		Misc,
		BeatFire
	}

	public class VerbProperties
	{
		public VerbCategory category;
		public bool isPrimary = true;
		public float range = 1.42f;
		public int noiseRadius;
		public TargetingParameters targetParams = new TargetingParameters();
		public float warmupTime;
		public float defaultCooldownTime;
		public float commonality = 1f;
		public Intelligence minIntelligence;
		public SoundDef soundCast;
		public ThingDef defaultProjectile;
	}

	public static class NativeVerbPropertiesDatabase
	{
		private static readonly Dictionary<VerbCategory, VerbProperties> verbs = new Dictionary<VerbCategory, VerbProperties>();

		public static VerbProperties VerbWithCategory(VerbCategory id)
		{
			// An unknown category gets a cached props object with default field values. The game's
			// table holds set values for each native verb.
			if (!verbs.TryGetValue(id, out VerbProperties props))
			{
				verbs[id] = props = new VerbProperties { category = id };
			}
			return props;
		}
	}

	public abstract class Verb
	{
		public VerbProperties verbProps;
		public Thing caster;
		public LocalTargetInfo currentTarget;

		public Pawn CasterPawn => caster as Pawn;

		protected abstract bool TryCastShot();
	}

	public static class CellFinder
	{
		public static bool TryFindClosestRegionWith(Region rootReg, TraverseParms traverseParams, Predicate<Region> validator, int maxRegions, out Region result, RegionType traversableRegionTypes = RegionType.Set_Passable)
		{
			Region found = null;
			// traverseParams is ignored here, so every region may be entered. The game only enters
			// regions that the parameters allow.
			RegionTraverser.BreadthFirstTraverse(rootReg, (from, r) => true, r =>
			{
				found = validator(r) ? r : null;
				return found != null;
			}, maxRegions, traversableRegionTypes);
			result = found;
			return found != null;
		}

		public static Region RandomRegionNear(Region root, int maxRegions, TraverseParms traverseParms, Predicate<Region> validator = null, Pawn pawnToAllow = null, RegionType traversableRegionTypes = RegionType.Set_Passable)
		{
			List<Region> regions = new List<Region>();
			// traverseParms and pawnToAllow are ignored here, and only the validator limits which
			// regions are entered. The game also checks both of them.
			RegionTraverser.BreadthFirstTraverse(root, (from, r) => validator == null || validator(r), r =>
			{
				regions.Add(r);
				return false;
			}, maxRegions, traversableRegionTypes);
			return regions.RandomElement() ?? root;
		}
	}

	public static class DebugThingPlaceHelper
	{
		/// <summary>
		/// Items and pawns can be spawned by the debug tools; buildings only when player-buildable ones are allowed.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool IsDebugSpawnable(ThingDef def, bool allowPlayerBuildable = false) => def.category == ThingCategory.Item || def.category == ThingCategory.Pawn || (allowPlayerBuildable && def.category == ThingCategory.Building);
	}
}

namespace Verse.AI
{
	public interface IAttackTarget
	{
		Thing Thing { get; }
	}

	public interface IAttackTargetSearcher
	{
		Thing Thing { get; }
	}

	public class AttackTargetsCache
	{
		private readonly Map map;

		public AttackTargetsCache(Map map)
		{
			this.map = map;
		}

		/// <summary>
		/// This stub scans every thing on the map on each call. The game keeps its hostile targets
		/// cached per faction.
		/// </summary>
		public List<IAttackTarget> GetPotentialTargetsFor(IAttackTargetSearcher th) => map.listerThings.AllThings.OfType<IAttackTarget>().Where(t => t.Thing.HostileTo(th.Thing)).ToList();

		public bool Debug_CheckIfInAllTargets(IAttackTarget t) => t != null && map.listerThings.AllThings.Contains(t.Thing);

		public bool Debug_CheckIfHostileToFaction(Faction f, IAttackTarget t) => t != null && f != null && f.HostileTo(t.Thing.Faction);
	}

	public static class SlaughtererMentalStateUtility
	{
		private static List<Pawn> tmpAnimals = new List<Pawn>();

		/// <summary>
		/// A random other animal of the slaughterer's faction on its map, or null when there is none.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Pawn FindAnimal(Pawn pawn)
		{
			tmpAnimals.Clear();
			tmpAnimals.AddRange(pawn.Map.mapPawns.SpawnedPawnsInFaction(pawn.Faction).Where(x => x != pawn && x.RaceProps.Animal && !x.Dead));
			if (!tmpAnimals.Any())
			{
				return null;
			}
			Pawn result = tmpAnimals.RandomElement();
			tmpAnimals.Clear();
			return result;
		}
	}
}

namespace Verse.AI.Group
{
	public class LordToil
	{
		public Lord lord;
		public readonly List<Func<bool>> failConditions = new List<Func<bool>>();

		public Map Map => lord.Map;

		public void AddFailCondition(Func<bool> failCondition) => failConditions.Add(failCondition);
	}

	public class LordJob
	{
		public virtual LordToil CreateStartingToil() => new LordToil();
	}

	public class LordJob_FormAndSendCaravan : LordJob
	{
	}

	/// <summary>
	/// Each tick a lord checks its current toil's fail conditions and ends when one holds.
	/// </summary>
	public class Lord
	{
		public LordJob LordJob;
		public Map Map;
		public Faction faction;
		public List<Pawn> ownedPawns = new List<Pawn>();
		private LordToil curToil;

		public LordToil CurLordToil => curToil;

		public void GotoToil(LordToil toil)
		{
			toil.lord = this;
			curToil = toil;
		}

		public void LordTick()
		{
			if (curToil.failConditions.ToList().Any(c => c()))
			{
				Map.lordManager.RemoveLord(this);
			}
		}
	}

	public class LordManager
	{
		public List<Lord> lords = new List<Lord>();

		public void AddLord(Lord newLord) => lords.Add(newLord);

		public void RemoveLord(Lord oldLord) => lords.Remove(oldLord);

		public void LordManagerTick() => lords.ToList().ForEach(l => l.LordTick());
	}

	public static class LordMaker
	{
		public static Lord MakeNewLord(Faction faction, LordJob lordJob, Map map, IEnumerable<Pawn> startingPawns = null)
		{
			Lord lord = new Lord { LordJob = lordJob, Map = map, faction = faction };
			lord.ownedPawns.AddRange(startingPawns ?? new Pawn[0]);
			lord.GotoToil(lordJob.CreateStartingToil());
			map.lordManager.AddLord(lord);
			return lord;
		}
	}
}

namespace RimWorld
{
	using Verse;
	using Verse.AI.Group;

	public class LordToil_Party : LordToil
	{
		public IntVec3 FlagLoc;

		public LordToil_Party(IntVec3 spot)
		{
			FlagLoc = spot;
		}
	}

	public class LordJob_Joinable_Party : LordJob
	{
		private readonly IntVec3 spot;
		private readonly Pawn organizer;

		public LordJob_Joinable_Party(IntVec3 spot, Pawn organizer)
		{
			this.spot = spot;
			this.organizer = organizer;
		}

		public Pawn Organizer => organizer;

		public override LordToil CreateStartingToil() => new LordToil_Party(spot);
	}
}
