using System;
using System.IO;
using System.Linq;
using RimWorld;
using Verse;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LostForest.Tests
{
	/// <summary>
	/// Test classes start the host in their constructor: Mono may run a type's static initializers as soon as a
	/// method that names the type is compiled, which must come after the host has loaded the mod.
	/// </summary>
	public abstract class HostTest
	{
		protected HostTest()
		{
			Host.Load();
		}
	}

	/// <summary>
	/// Starts the host once, as the game would, with the mod loaded from the repository root; each test starts a new game.
	/// </summary>
	public static class Host
	{
		private static bool loaded;

		/// <summary>
		/// What the log recorded while the host loaded the mod.
		/// </summary>
		public static string[] LoadErrors;
		public static string[] LoadWarnings;

		public static string RepoRoot
		{
			get
			{
				string dir = AppDomain.CurrentDomain.BaseDirectory;
				while (!File.Exists(Path.Combine(dir, "LostForest.sln")))
				{
					dir = Path.GetDirectoryName(dir);
				}
				return dir;
			}
		}

		public static void Load()
		{
			if (!loaded)
			{
				loaded = true;
				GenFilePaths.ConfigFolderPath = Path.Combine(Path.GetTempPath(), "LostForestTests" + Guid.NewGuid().ToString("N"));
				LoadedModManager.LoadAllActiveMods(new ModContentPack(RepoRoot, "LostForest", typeof(LostForestMod).Assembly));
				LoadErrors = Log.Errors.ToArray();
				LoadWarnings = Log.Warnings.ToArray();
			}
		}

		public static Map NewGame(int mapSize = 30)
		{
			NoGame();
			// The player has answered this version's update notice, so it does not pause the game; its own tests turn it on.
			LostForestSettings.VersionLabel = DefDatabase<Data.LFUpdateInfo>.AllDefs.Last().MODver;
			LostForestSettings.UpdateNoticeIsEnabled = false;
			return Game.StartNew(mapSize).Maps[0];
		}

		/// <summary>
		/// Leaves the game, as on the main menu, and clears what the stand-in recorded.
		/// </summary>
		public static void NoGame()
		{
			Load();
			Current.Game = null;
			Log.Messages.Clear();
			Log.Warnings.Clear();
			Log.Errors.Clear();
			Messages.Recorded.Clear();
			UnityEngine.Graphics.Drawn.Clear();
			UnityEngine.GUI.DrawnTextures.Clear();
			Widgets.Labels.Clear();
			Verse.Sound.SoundStarter.Played.Clear();
			MoteMaker.ThrownTexts.Clear();
			Verse.AI.ToilEffects.ProgressBars.Clear();
		}

		public static Pawn Spawn(PawnKindDef kind, IntVec3 cell, Faction faction = null)
		{
			Pawn pawn = PawnGenerator.GeneratePawn(kind, faction);
			return (Pawn)GenSpawn.Spawn(pawn, cell, Find.CurrentMap);
		}

		public static Thing Spawn(ThingDef def, IntVec3 cell, Faction faction = null)
		{
			Thing thing = ThingMaker.MakeThing(def);
			thing.SetFactionDirect(faction);
			return GenSpawn.Spawn(thing, cell, Find.CurrentMap);
		}

		public static Pawn Colonist(IntVec3 cell) => Spawn(DefDatabase<PawnKindDef>.GetNamed("Colonist"), cell, Faction.OfPlayer);

		public static T Injure<T>(Pawn pawn, string hediff, float severity) where T : Hediff
		{
			T injury = (T)HediffMaker.MakeHediff(DefDatabase<HediffDef>.GetNamed(hediff), pawn);
			injury.Severity = severity;
			pawn.health.AddHediff(injury);
			return injury;
		}

		/// <summary>
		/// Marks the Ancient One's quest as complete, after which a Dragonia may live on the world.
		/// </summary>
		public static void AllowDragonia() => Find.World.GetComponent<LF_WorldManager>().QuestStage_GaitOfAncientOne = 200;

		public static void Tick(int ticks) => Find.TickManager.DoTicks(ticks);

		/// <summary>
		/// Ticks until the pawn has no job, at most the given number of ticks; returns the ticks taken.
		/// </summary>
		public static int TickUntilIdle(Pawn pawn, int maxTicks = 5000)
		{
			int ticks = 0;
			while (pawn.CurJob != null && ticks < maxTicks)
			{
				Tick(1);
				ticks++;
			}
			return ticks;
		}
	}
}
