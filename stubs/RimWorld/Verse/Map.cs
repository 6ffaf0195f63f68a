// Part of the plain stand-in for the game host so that the mod can run here: maps, their grids and listers, one region and one room.
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using RimWorld.Planet;
using UnityEngine;
using Verse.AI;
using Verse.AI.Group;

namespace Verse
{
	public class MapComponent : IExposable
	{
		public Map map;

		public MapComponent(Map map)
		{
			this.map = map;
		}

		public virtual void MapComponentTick()
		{
		}

		public virtual void ExposeData()
		{
		}
	}

	/// <summary>
	/// One plain world: every cell of a map lies in its one region, room and room group.
	/// </summary>
	public class Map : IIncidentTarget
	{
		public IntVec3 Size;
		public int Tile { get; set; }
		public BiomeDef Biome;
		/// <summary>
		/// Nothing fills this list here. The game creates one instance of each MapComponent
		/// subclass when a map is set up.
		/// </summary>
		public List<MapComponent> components = new List<MapComponent>();
		public ThingGrid thingGrid;
		public TerrainGrid terrainGrid;
		public RoofGrid roofGrid;
		public FogGrid fogGrid;
		public AreaManager areaManager;
		public MapPawns mapPawns;
		public ListerThings listerThings = new ListerThings();
		public ListerBuildings listerBuildings = new ListerBuildings();
		public WeatherManager weatherManager = new WeatherManager();
		public MapTemperature mapTemperature = new MapTemperature();
		public GameConditionManager gameConditionManager = new GameConditionManager();
		public MoteCounter moteCounter = new MoteCounter();
		public AttackTargetsCache attackTargetsCache;
		public ReservationManager reservationManager = new ReservationManager();
		public PawnDestinationReservationManager pawnDestinationReservationManager = new PawnDestinationReservationManager();
		public OverlayDrawer overlayDrawer = new OverlayDrawer();
		public LordManager lordManager = new LordManager();
		public ZoneManager zoneManager = new ZoneManager();
		public PowerNet powerNet = new PowerNet();
		public Region region;
		public Room room;
		private readonly StoryState storyState;

		public Map(int size, int tile)
		{
			Size = new IntVec3(size, 1, size);
			Tile = tile;
			thingGrid = new ThingGrid(this);
			terrainGrid = new TerrainGrid(this);
			roofGrid = new RoofGrid(this);
			fogGrid = new FogGrid(this);
			areaManager = new AreaManager(this);
			mapPawns = new MapPawns(this);
			attackTargetsCache = new AttackTargetsCache(this);
			region = new Region(this);
			room = new Room(this);
			storyState = new StoryState(this);
		}

		public IEnumerable<IntVec3> AllCells
		{
			get
			{
				for (int z = 0; z < Size.z; z++)
				{
					for (int x = 0; x < Size.x; x++)
					{
						yield return new IntVec3(x, 0, z);
					}
				}
			}
		}

		public int CellIndex(IntVec3 c) => c.z * Size.x + c.x;

		public StoryState StoryState => storyState;

		public void MapPreTick()
		{
			int ticks = Find.TickManager.TicksGame;
			// Every spawned thing is ticked each tick and rare-ticked every 250 ticks, whatever
			// its def's ticker type. The game ticks a thing only at the rate its ticker type asks
			// for.
			foreach (Thing thing in listerThings.AllThings.ToList())
			{
				if (thing.Spawned && thing.Map == this)
				{
					thing.Tick();
					if (ticks % 250 == 0 && thing.Spawned)
					{
						thing.TickRare();
					}
				}
			}
			lordManager.LordManagerTick();
			components.ForEach(c => c.MapComponentTick());
		}
	}

	public class ThingGrid
	{
		private readonly Map map;
		private readonly List<Thing>[] things;

		public ThingGrid(Map map)
		{
			this.map = map;
			things = new List<Thing>[map.Size.x * map.Size.z];
			for (int i = 0; i < things.Length; i++)
			{
				things[i] = new List<Thing>();
			}
		}

		public List<Thing> ThingsListAt(IntVec3 c) => c.InBounds(map) ? things[map.CellIndex(c)] : new List<Thing>();

		public void Register(Thing t) => ThingsListAt(t.Position).Add(t);

		public void Deregister(Thing t) => ThingsListAt(t.Position).Remove(t);
	}

	public class TerrainGrid
	{
		private readonly Map map;
		private readonly TerrainDef[] terrain;

		public TerrainGrid(Map map)
		{
			this.map = map;
			terrain = new TerrainDef[map.Size.x * map.Size.z];
			// Every cell starts as Soil here. The game lays terrain out during map generation.
			TerrainDef soil = DefDatabase<TerrainDef>.GetNamed("Soil");
			for (int i = 0; i < terrain.Length; i++)
			{
				terrain[i] = soil;
			}
		}

		public TerrainDef TerrainAt(IntVec3 c) => terrain[map.CellIndex(c)];

		public void SetTerrain(IntVec3 c, TerrainDef newTerr) => terrain[map.CellIndex(c)] = newTerr;
	}

	/// <summary>
	/// One flag for each cell of a map.
	/// </summary>
	public class BoolGrid
	{
		private readonly Map map;
		private readonly bool[] cells;

		public BoolGrid(Map map)
		{
			this.map = map;
			cells = new bool[map.Size.x * map.Size.z];
		}

		public bool this[IntVec3 c]
		{
			get => c.InBounds(map) && cells[map.CellIndex(c)];
			set => cells[map.CellIndex(c)] = value;
		}
	}

	public class RoofGrid : BoolGrid
	{
		public RoofGrid(Map map) : base(map)
		{
		}

		public bool Roofed(IntVec3 c) => this[c];
	}

	public class FogGrid : BoolGrid
	{
		public FogGrid(Map map) : base(map)
		{
		}

		public bool IsFogged(IntVec3 c) => this[c];
	}

	public class Area : BoolGrid
	{
		public Area(Map map) : base(map)
		{
		}
	}

	public class Area_Home : Area
	{
		public Area_Home(Map map) : base(map)
		{
		}
	}

	public class AreaManager
	{
		public Area_Home Home;

		public AreaManager(Map map)
		{
			Home = new Area_Home(map);
		}
	}

	public class MapPawns
	{
		private readonly Map map;

		public MapPawns(Map map)
		{
			this.map = map;
		}

		public List<Pawn> AllPawnsSpawned => map.listerThings.AllThings.OfType<Pawn>().ToList();

		/// <summary>
		/// The spawned pawns and the pawns they carry.
		/// </summary>
		public List<Pawn> AllPawns
		{
			get
			{
				List<Pawn> spawned = AllPawnsSpawned;
				return spawned.Concat(spawned.SelectMany(p => p.carryTracker.innerContainer.OfType<Pawn>())).ToList();
			}
		}

		public List<Pawn> SpawnedPawnsInFaction(Faction faction) => AllPawnsSpawned.Where(p => p.Faction == faction).ToList();
	}

	public enum ThingRequestGroup
	{
		Undefined,
		AttackTarget,
		ProjectileHitFlag
	}

	public struct ThingRequest
	{
		public ThingDef singleDef;
		public ThingRequestGroup group;

		public static ThingRequest ForDef(ThingDef singleDef) => new ThingRequest { singleDef = singleDef };

		public static ThingRequest ForGroup(ThingRequestGroup group) => new ThingRequest { group = group };

		public bool Accepts(Thing t) => singleDef != null ? t.def == singleDef : group == ThingRequestGroup.AttackTarget ? t is IAttackTarget : group == ThingRequestGroup.ProjectileHitFlag && t is Projectile;
	}

	public class ListerThings
	{
		public readonly List<Thing> AllThings = new List<Thing>();
		private readonly Dictionary<ThingDef, List<Thing>> byDef = new Dictionary<ThingDef, List<Thing>>();

		public List<Thing> ThingsOfDef(ThingDef def) => byDef.TryGetValue(def, out List<Thing> list) ? list : new List<Thing>();

		public List<Thing> ThingsInGroup(ThingRequestGroup group) => ThingsMatching(ThingRequest.ForGroup(group));

		public List<Thing> ThingsMatching(ThingRequest req) => req.singleDef != null ? ThingsOfDef(req.singleDef) : AllThings.Where(req.Accepts).ToList();

		public void Add(Thing t)
		{
			AllThings.Add(t);
			if (!byDef.TryGetValue(t.def, out List<Thing> list))
			{
				byDef[t.def] = list = new List<Thing>();
			}
			list.Add(t);
			if (t is Building b && b.Faction == Faction.OfPlayer)
			{
				t.Map.listerBuildings.allBuildingsColonist.Add(b);
			}
		}

		public void Remove(Thing t)
		{
			AllThings.Remove(t);
			ThingsOfDef(t.def).Remove(t);
			if (t is Building b)
			{
				t.Map.listerBuildings.allBuildingsColonist.Remove(b);
			}
		}
	}

	public class ListerBuildings
	{
		public List<Building> allBuildingsColonist = new List<Building>();
	}

	public class WeatherManager
	{
		public float RainRate { get; set; }
	}

	public class MapTemperature
	{
		/// <summary>
		/// This outdoor temperature changes only when set. The game derives it from the tile, the
		/// season and the weather.
		/// </summary>
		public float OutdoorTemp { get; set; } = 21f;
	}

	public class GameConditionManager
	{
		public readonly List<GameConditionDef> ActiveConditions = new List<GameConditionDef>();

		public bool ConditionIsActive(GameConditionDef def) => ActiveConditions.Contains(def);
	}

	public class MoteCounter
	{
		private int moteCount;

		public bool SaturatedLowPriority => moteCount > 220;

		public void Notify_MoteSpawned() => moteCount++;

		public void Notify_MoteDespawned() => moteCount--;
	}

	public enum OverlayTypes
	{
		BurningWick,
		QuestionMark
	}

	/// <summary>
	/// Records every overlay drawn over a thing.
	/// </summary>
	public class OverlayDrawer
	{
		public readonly List<KeyValuePair<Thing, OverlayTypes>> Drawn = new List<KeyValuePair<Thing, OverlayTypes>>();

		/// <summary>
		/// Overlays are only recorded here and are never cleared. The game draws them on screen.
		/// </summary>
		public void DrawOverlay(Thing t, OverlayTypes overlayType) => Drawn.Add(new KeyValuePair<Thing, OverlayTypes>(t, overlayType));
	}

	public class Zone
	{
		public List<IntVec3> cells = new List<IntVec3>();
	}

	public class Zone_Stockpile : Zone
	{
	}

	public class ZoneManager
	{
		public readonly List<Zone> AllZones = new List<Zone>();

		public void RegisterZone(Zone newZone) => AllZones.Add(newZone);
	}

	public enum RegionType
	{
		Set_Passable = 7
	}

	public delegate bool RegionEntryPredicate(Region from, Region to);

	public delegate bool RegionProcessor(Region reg);

	public class Region
	{
		private readonly Map map;
		public Building_Door door;

		public Region(Map map)
		{
			this.map = map;
		}

		public IEnumerable<IntVec3> Cells => map.AllCells;
		public ListerThings ListerThings => map.listerThings;

		/// <summary>
		/// No allowed areas restrict pawns here, so a region is forbidden only to a pawn that is not on its map.
		/// </summary>
		public bool IsForbiddenEntirely(Pawn pawn) => pawn.Map != map;
	}

	public class RoomGroup
	{
		public float Temperature = 21f;
		public int CellCount;
	}

	public class Room
	{
		public RoomGroup Group;
		public readonly Dictionary<RoomStatDef, float> stats = new Dictionary<RoomStatDef, float>();

		public Room(Map map)
		{
			Group = new RoomGroup { CellCount = map.Size.x * map.Size.z };
		}

		public float GetStat(RoomStatDef roomStat) => stats.TryGetValue(roomStat, out float v) ? v : 0f;
	}

	public static class RegionTraverser
	{
		public static void BreadthFirstTraverse(Region root, RegionEntryPredicate entryCondition, RegionProcessor regionProcessor, int maxRegions = 999999, RegionType traversableRegionTypes = RegionType.Set_Passable)
		{
			// Only the root is processed and the entry condition is never called. The game walks
			// outward through neighbouring regions, up to maxRegions.
			if (root != null && maxRegions > 0)
			{
				regionProcessor(root);
			}
		}
	}

	public static class GridsUtility
	{
		public static bool InBounds(this IntVec3 c, Map map) => c.x >= 0 && c.z >= 0 && c.x < map.Size.x && c.z < map.Size.z;

		public static List<Thing> GetThingList(this IntVec3 c, Map map) => map.thingGrid.ThingsListAt(c);

		public static TerrainDef GetTerrain(this IntVec3 c, Map map) => map.terrainGrid.TerrainAt(c);

		public static Thing GetFirstThing(this IntVec3 c, Map map, ThingDef def) => c.GetThingList(map).FirstOrDefault(t => t.def == def);

		public static bool Roofed(this IntVec3 c, Map map) => map.roofGrid.Roofed(c);

		public static bool Fogged(this IntVec3 c, Map map) => map.fogGrid.IsFogged(c);

		public static bool Impassable(this IntVec3 c, Map map) => c.GetTerrain(map).passability == Traversability.Impassable || c.GetThingList(map).Any(t => t.def.passability == Traversability.Impassable);

		public static float GetTemperature(this IntVec3 c, Map map) => GenTemperature.GetTemperatureForCell(c, map);

		public static Region GetRegion(this IntVec3 c, Map map, RegionType allowedRegionTypes = RegionType.Set_Passable) => c.InBounds(map) && !c.Impassable(map) ? map.region : null;
	}

	public static class RegionAndRoomQuery
	{
		public static Region GetRegion(this Thing thing, RegionType allowedRegionTypes = RegionType.Set_Passable) => thing.Spawned ? thing.Position.GetRegion(thing.Map, allowedRegionTypes) : null;

		public static Room GetRoom(this Thing thing, RegionType allowedRegionTypes = RegionType.Set_Passable) => thing.Spawned && thing.Position.InBounds(thing.Map) ? thing.Map.room : null;

		public static RoomGroup GetRoomGroup(this Thing thing) => thing.GetRoom()?.Group;
	}

	public static class GenAdj
	{
		public static IEnumerable<IntVec3> CellsAdjacent8Way(IntVec3 c)
		{
			for (int dx = -1; dx <= 1; dx++)
			{
				for (int dz = -1; dz <= 1; dz++)
				{
					if (dx != 0 || dz != 0)
					{
						yield return new IntVec3(c.x + dx, 0, c.z + dz);
					}
				}
			}
		}

		public static bool AdjacentTo8WayOrInside(this Thing a, Thing b) => Math.Abs(a.Position.x - b.Position.x) <= 1 && Math.Abs(a.Position.z - b.Position.z) <= 1;
	}

	public static class GenRadial
	{
		public static IEnumerable<IntVec3> RadialCellsAround(IntVec3 center, float radius, bool useCenter)
		{
			// Cells come out column by column from the lower-left corner, not nearest first as the
			// game's radial pattern gives them.
			int r = Mathf.CeilToInt(radius);
			for (int dx = -r; dx <= r; dx++)
			{
				for (int dz = -r; dz <= r; dz++)
				{
					IntVec3 c = new IntVec3(center.x + dx, 0, center.z + dz);
					if ((useCenter || c != center) && c.InHorDistOf(center, radius))
					{
						yield return c;
					}
				}
			}
		}
	}

	public static class GenView
	{
		/// <summary>
		/// Only map bounds are checked here. The game also requires the spot to be in the camera's
		/// view.
		/// </summary>
		public static bool ShouldSpawnMotesAt(this Vector3 loc, Map map) => loc.ToIntVec3().InBounds(map);
	}

	public static class GenTemperature
	{
		/// <summary>
		/// Roofed cells have the room's temperature, the others the outdoor one.
		/// </summary>
		public static float GetTemperatureForCell(IntVec3 c, Map map) => map == null ? 21f : c.InBounds(map) && c.Roofed(map) ? map.room.Group.Temperature : map.mapTemperature.OutdoorTemp;

		/// <summary>
		/// The change toward the target that the energy can make in the cell's room: heating when the energy is
		/// positive, cooling when negative, spread over the room's cells.
		/// </summary>
		public static float ControlTemperatureTempChange(IntVec3 cell, Map map, float energyLimit, float targetTemperature)
		{
			RoomGroup group = map.room.Group;
			float maxChange = Mathf.Abs(energyLimit) / Mathf.Max(1, group.CellCount);
			float diff = targetTemperature - group.Temperature;
			return energyLimit > 0f ? Mathf.Clamp(diff, 0f, maxChange) : Mathf.Clamp(diff, -maxChange, 0f);
		}
	}

	public static class ForbidUtility
	{
		public static bool IsForbidden(this Thing t, Pawn pawn) => t.forbiddenInt && pawn != null && pawn.Faction == Faction.OfPlayer;

		/// <summary>
		/// Any thing can be set forbidden here, and warnOnFail is ignored. The game changes only
		/// things that can be forbidden and reports the others.
		/// </summary>
		public static void SetForbidden(this Thing t, bool value, bool warnOnFail = true) => t.forbiddenInt = value;
	}

	public static class GenClosest
	{
		public static Thing ClosestThingReachable(IntVec3 root, Map map, ThingRequest thingReq, PathEndMode peMode, TraverseParms traverseParams, float maxDistance = 9999f, Predicate<Thing> validator = null, IEnumerable<Thing> customGlobalSearchSet = null, int searchRegionsMin = 0, int searchRegionsMax = -1, bool forceAllowGlobalSearch = false)
		{
			// Every matching thing is scanned and sorted by distance, and the region limits are
			// ignored. The game searches region by region outward from root.
			return (customGlobalSearchSet ?? map.listerThings.ThingsMatching(thingReq))
				.Where(t => t.Spawned && t.Position.InHorDistOf(root, maxDistance) && (validator == null || validator(t)) && (traverseParams.pawn == null || traverseParams.pawn.CanReach(t, peMode, traverseParams.maxDanger)))
				.OrderBy(t => (t.Position - root).LengthHorizontalSquared)
				.FirstOrDefault();
		}
	}

	public static class DijkstraUtility
	{
		public static IEnumerable<IntVec3> AdjacentCellsNeighborsGetter(IntVec3 cell, Map map) => GenAdj.CellsAdjacent8Way(cell);
	}
}
