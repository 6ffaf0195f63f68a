// Part of the plain stand-in for the game host so that the mod can run here: the game, its world and maps, the tick loop and Find.
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using RimWorld.Planet;
using UnityEngine;
using Verse.AI;

namespace Verse
{
	public static class Current
	{
		public static Game Game;
	}

	/// <summary>
	/// A new game: a world with its components and factions, then maps with their components; the tick manager runs it.
	/// </summary>
	public class Game
	{
		public World World;
		public List<Map> Maps = new List<Map>();
		public Map CurrentMap;
		public TickManager tickManager = new TickManager();
		public ResearchManager researchManager = new ResearchManager();
		public LetterStack letterStack = new LetterStack();
		public WindowStack windowStack = new WindowStack();
		public Selector selector = new Selector();
		public BattleLog battleLog = new BattleLog();

		public static Game StartNew(int mapSize = 50)
		{
			Game game = new Game();
			Current.Game = game;
			game.World = new World();
			foreach (Type t in GenTypes.AllTypes.Where(t => !t.IsAbstract && typeof(WorldComponent).IsAssignableFrom(t)))
			{
				game.World.components.Add((WorldComponent)Activator.CreateInstance(t, game.World));
			}
			game.AddMap(mapSize);
			game.World.components.ForEach(c => c.FinalizeInit());
			return game;
		}

		public Map AddMap(int size)
		{
			Map map = new Map(size, World.grid.TileNear(30f) + Maps.Count) { Biome = DefDatabase<BiomeDef>.AllDefs.FirstOrDefault() };
			foreach (Type t in GenTypes.AllTypes.Where(t => !t.IsAbstract && typeof(MapComponent).IsAssignableFrom(t)))
			{
				map.components.Add((MapComponent)Activator.CreateInstance(t, map));
			}
			Maps.Add(map);
			CurrentMap = CurrentMap ?? map;
			return map;
		}
	}

	public class TickManager
	{
		private int ticksGameInt;
		public int gameStartAbsTick = 300000;

		public int TicksGame => ticksGameInt;
		public int TicksAbs => ticksGameInt + gameStartAbsTick;

		/// <summary>
		/// Only windows with forcePause pause this stub, which has no time speed setting; in the
		/// game a paused time speed also stops the ticks.
		/// </summary>
		public bool Paused => Find.WindowStack.Windows.Any(w => w.forcePause);

		public void DoSingleTick()
		{
			if (Paused)
			{
				return;
			}
			ticksGameInt++;
			foreach (Map map in Find.Maps.ToList())
			{
				map.MapPreTick();
			}
			Find.World.components.ForEach(c => c.WorldComponentTick());
		}

		public void DoTicks(int count)
		{
			for (int i = 0; i < count; i++)
			{
				DoSingleTick();
			}
		}
	}

	public class ResearchManager
	{
		private readonly HashSet<ResearchProjectDef> finished = new HashSet<ResearchProjectDef>();

		/// <summary>
		/// Nothing fills this set, so every project reads as unfinished here; in the game, research
		/// progress finishes projects.
		/// </summary>
		public bool IsFinished(ResearchProjectDef proj) => finished.Contains(proj);
	}

	public class Selector
	{
		public readonly List<object> SelectedObjects = new List<object>();

		public void Select(object obj) => SelectedObjects.Add(obj);
	}

	public static class Prefs
	{
		public static bool DevMode;
	}

	public static class Find
	{
		public static World World => Current.Game?.World;
		/// <summary>
		/// With no game this gives a new empty list, where the game's Find.Maps would throw on the
		/// missing game.
		/// </summary>
		public static List<Map> Maps => Current.Game?.Maps ?? new List<Map>();
		public static Map CurrentMap => Current.Game?.CurrentMap;
		public static TickManager TickManager => Current.Game?.tickManager;
		public static ResearchManager ResearchManager => Current.Game?.researchManager;
		public static LetterStack LetterStack => Current.Game?.letterStack;
		public static WindowStack WindowStack => Current.Game?.windowStack;
		public static Selector Selector => Current.Game?.selector;
		public static BattleLog BattleLog => Current.Game?.battleLog;
		public static WorldPawns WorldPawns => World?.worldPawns;
		public static WorldObjectsHolder WorldObjects => World?.worldObjects;
		public static WorldGrid WorldGrid => World?.grid;
		public static FactionManager FactionManager => World?.factionManager;
		public static LanguageWorker ActiveLanguageWorker { get; } = new LanguageWorker();
	}
}
