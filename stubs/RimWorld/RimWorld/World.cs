// Part of the plain stand-in for the game host so that the mod can run here: the world, factions, world pawns, sites and incidents.
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld.Planet;
using UnityEngine;
using Verse;

namespace RimWorld.Planet
{
	public class WorldComponent : IExposable
	{
		public World world;

		public WorldComponent(World world)
		{
			this.world = world;
		}

		public virtual void FinalizeInit()
		{
		}

		public virtual void WorldComponentTick()
		{
		}

		public virtual void ExposeData()
		{
		}
	}

	public class World : IIncidentTarget
	{
		public List<WorldComponent> components = new List<WorldComponent>();
		public WorldPawns worldPawns = new WorldPawns();
		public WorldObjectsHolder worldObjects = new WorldObjectsHolder();
		public WorldGrid grid = new WorldGrid();
		public FactionManager factionManager = new FactionManager();
		private readonly StoryState storyState;

		public World()
		{
			storyState = new StoryState(this);
		}

		public StoryState StoryState => storyState;

		public T GetComponent<T>() where T : WorldComponent => components.OfType<T>().FirstOrDefault();
	}

	/// <summary>
	/// Tile t lies at longitude (t mod 360) - 180 and latitude (t / 360 mod 180) - 90.
	/// </summary>
	public class WorldGrid
	{
		public Vector2 LongLatOf(int tileID) => new Vector2(tileID % 360 - 180f, tileID / 360 % 180 - 90f);

		public int TileNear(float latitude) => ((int)latitude + 90) * 360 + 180;
	}

	public enum PawnDiscardDecideMode
	{
		Decide
	}

	public class WorldPawns
	{
		private readonly List<Pawn> pawns = new List<Pawn>();

		public IEnumerable<Pawn> AllPawnsAliveOrDead => pawns;
		public IEnumerable<Pawn> AllPawnsAlive => pawns.Where(p => !p.Dead);

		/// <summary>
		/// The discardMode argument is ignored and the pawn is always kept in the list, whereas the
		/// game uses the mode to decide whether a world pawn is kept or discarded.
		/// </summary>
		public void PassToWorld(Pawn pawn, PawnDiscardDecideMode discardMode = PawnDiscardDecideMode.Decide)
		{
			if (pawn.Spawned)
			{
				pawn.DeSpawn();
			}
			if (!pawns.Contains(pawn))
			{
				pawns.Add(pawn);
			}
		}

		public void RemovePawn(Pawn p) => pawns.Remove(p);
	}

	public class WorldObject
	{
		public int Tile = -1;
		private Faction factionInt;

		public Faction Faction => factionInt;

		public void SetFaction(Faction newFaction) => factionInt = newFaction;
	}

	public class SitePart
	{
		public SitePartDef def;
	}

	public class Site : WorldObject
	{
		public SiteCoreDef core;
		public List<SitePart> parts = new List<SitePart>();
	}

	public class Caravan : WorldObject
	{
		public List<Pawn> pawns = new List<Pawn>();
	}

	public class WorldObjectsHolder
	{
		public readonly List<WorldObject> AllWorldObjects = new List<WorldObject>();

		public List<Site> Sites => AllWorldObjects.OfType<Site>().ToList();
		public List<Caravan> Caravans => AllWorldObjects.OfType<Caravan>().ToList();

		public void Add(WorldObject o) => AllWorldObjects.Add(o);

		public bool AnyWorldObjectAt(int tile) => AllWorldObjects.Any(o => o.Tile == tile);
	}

	public static class CaravanUtility
	{
		public static bool IsPlayerControlledCaravanMember(this Pawn p) => Find.WorldObjects.Caravans.Any(c => c.Faction == Faction.OfPlayer && c.pawns.Contains(p));
	}

	public static class CaravanFormingUtility
	{
		public static bool IsFormingCaravan(this Pawn p) => p.Spawned && p.Map.lordManager.lords.Any(l => l.LordJob is Verse.AI.Group.LordJob_FormAndSendCaravan && l.ownedPawns.Contains(p));
	}

	/// <summary>
	/// The first free tile from 7 tiles east of the player's first map.
	/// </summary>
	public static class TileFinder
	{
		/// <summary>
		/// This stub always finds a tile and returns true, whereas the game's search can fail and
		/// return false.
		/// </summary>
		public static bool TryFindNewSiteTile(out int tile)
		{
			int candidate = Find.Maps.Count == 0 ? 0 : Find.Maps[0].Tile + 7;
			while (Find.WorldObjects.AnyWorldObjectAt(candidate) || Find.Maps.Any(m => m.Tile == candidate))
			{
				candidate++;
			}
			tile = candidate;
			return true;
		}
	}

	public static class SiteMaker
	{
		public static Site MakeSite(SiteCoreDef core, SitePartDef sitePart, int tile, Faction faction)
		{
			Site site = new Site { core = core, Tile = tile };
			site.parts.Add(new SitePart { def = sitePart });
			site.SetFaction(faction);
			return site;
		}
	}
}

namespace RimWorld
{
	public enum FactionRelationKind
	{
		Hostile,
		Neutral,
		Ally
	}

	public class Faction
	{
		public string name;
		public bool isPlayer;
		public FactionRelationKind PlayerRelationKind;

		public bool IsPlayer => isPlayer;

		public static Faction OfPlayer => Find.FactionManager.OfPlayer;

		/// <summary>
		/// Against the player a faction is hostile by its relation; two other factions are hostile when exactly one
		/// of them is the player's enemy.
		/// </summary>
		public bool HostileTo(Faction other)
		{
			if (other == null || other == this)
			{
				return false;
			}
			if (isPlayer || other.isPlayer)
			{
				return (isPlayer ? other : this).PlayerRelationKind == FactionRelationKind.Hostile;
			}
			return PlayerRelationKind == FactionRelationKind.Hostile != (other.PlayerRelationKind == FactionRelationKind.Hostile);
		}

		public override string ToString() => name;
	}

	public class FactionManager
	{
		public readonly List<Faction> AllFactions = new List<Faction>
		{
			new Faction { name = "Player", isPlayer = true, PlayerRelationKind = FactionRelationKind.Ally },
			new Faction { name = "Ally", PlayerRelationKind = FactionRelationKind.Ally },
			new Faction { name = "Neutral", PlayerRelationKind = FactionRelationKind.Neutral },
			new Faction { name = "Enemy", PlayerRelationKind = FactionRelationKind.Hostile }
		};

		public Faction OfPlayer => AllFactions[0];

		public Faction FirstFactionOfRelation(FactionRelationKind kind) => AllFactions.First(f => !f.isPlayer && f.PlayerRelationKind == kind);
	}

	public static class GenHostility
	{
		public static bool HostileTo(this Thing a, Thing b)
		{
			if (a == null || b == null || a == b)
			{
				return false;
			}
			if ((a is Pawn pa && pa.InAggroMentalState) || (b is Pawn pb && pb.InAggroMentalState))
			{
				return true;
			}
			return a.Faction != null && a.Faction.HostileTo(b.Faction);
		}
	}

	public interface IIncidentTarget
	{
		StoryState StoryState { get; }
	}

	public class StoryState
	{
		public IIncidentTarget target;
		public readonly Dictionary<IncidentDef, int> lastFireTicks = new Dictionary<IncidentDef, int>();

		public StoryState(IIncidentTarget target)
		{
			this.target = target;
		}

		public void Notify_IncidentFired(FiringIncident fi) => lastFireTicks[fi.def] = Find.TickManager.TicksGame;
	}

	public class IncidentParms
	{
		public IIncidentTarget target;
		public float points = -1f;
	}

	public class IncidentWorker
	{
		public IncidentDef def;

		/// <summary>
		/// The forced argument is ignored and only CanFireNowSub decides, whereas the game's
		/// CanFireNow also applies its own checks before calling it.
		/// </summary>
		public bool CanFireNow(IncidentParms parms, bool forced = false) => CanFireNowSub(parms);

		public bool TryExecute(IncidentParms parms) => TryExecuteWorker(parms);

		protected virtual bool CanFireNowSub(IncidentParms parms) => true;

		protected virtual bool TryExecuteWorker(IncidentParms parms) => false;
	}

	public class StorytellerComp
	{
	}

	public class StorytellerComp_SingleMTB : StorytellerComp
	{
	}

	public class FiringIncident
	{
		public IncidentDef def;
		public StorytellerComp source;
		public IncidentParms parms;

		public FiringIncident(IncidentDef def, StorytellerComp source, IncidentParms parms = null)
		{
			this.def = def;
			this.source = source;
			this.parms = parms;
		}
	}

	public static class StorytellerUtility
	{
		/// <summary>
		/// 60 points for each pawn of the player on the target's maps, at least 35.
		/// </summary>
		public static float DefaultThreatPointsNow(IIncidentTarget target)
		{
			IEnumerable<Map> maps = target is Map map ? new[] { map } : (IEnumerable<Map>)Find.Maps;
			// The game bases threat points on colony wealth among other things, but here only the
			// player's spawned pawns count, so two pawns give max(35, 120) = 120.
			return Mathf.Max(35f, maps.Sum(m => m.mapPawns.SpawnedPawnsInFaction(Faction.OfPlayer).Count) * 60f);
		}
	}

	public static class PawnGenerator
	{
		/// <summary>
		/// Only the race's thing is made and given its kind and faction, whereas the game's
		/// generator also builds the pawn's body, age, story and the rest.
		/// </summary>
		public static Pawn GeneratePawn(PawnKindDef kindDef, Faction faction = null)
		{
			Pawn pawn = (Pawn)ThingMaker.MakeThing(kindDef.race);
			pawn.kindDef = kindDef;
			pawn.SetFactionDirect(faction);
			return pawn;
		}
	}
}
