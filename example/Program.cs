// The start: plays the host's part as the game would. It loads the mod from the repository root, starts a game
// with one small map, spawns the mod's seven races there for the player, draws the mod's settings window once,
// runs one in-game day, answering the update notice with "OK" when it opens, and prints what the log, letters and
// messages recorded.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using RimWorld;
using UnityEngine;
using Verse;

namespace Example
{
	public static class Program
	{
		public static int Main()
		{
			string root = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(root, "LostForest.sln")))
			{
				root = Path.GetDirectoryName(root);
			}
			GenFilePaths.ConfigFolderPath = Path.Combine(Path.GetTempPath(), "LostForestExample");
			Assembly mod = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LostForest.dll"));
			LoadedModManager.LoadAllActiveMods(new ModContentPack(root, "LostForest", mod));

			Map map = Game.StartNew(40).Maps[0];
			// A world in which the Ancient One's quest is complete, so that its Dragonia may live there.
			Type worldManager = mod.GetType("LostForest.LF_WorldManager");
			worldManager.GetField("QuestStage_GaitOfAncientOne").SetValue(Find.World.components.First(c => c.GetType() == worldManager), 200);
			int x = 5;
			foreach (PawnKindDef kind in DefDatabase<PawnKindDef>.AllDefs.Where(k => k.defName.StartsWith("LF_")))
			{
				Pawn pawn = PawnGenerator.GeneratePawn(kind, Faction.OfPlayer);
				GenSpawn.Spawn(pawn, new IntVec3(x, 0, 20), map);
				x += 4;
			}
			LoadedModManager.ModHandles.First().DoSettingsWindowContents(new Rect(0f, 0f, 860f, 640f));
			while (Find.TickManager.TicksGame < 60000)
			{
				Find.TickManager.DoSingleTick();
				// A window that pauses the game waits for the player: answer it with its first option, as a click on "OK".
				if (Find.WindowStack.Windows.LastOrDefault() is Dialog_NodeTree dialog)
				{
					Console.WriteLine("== " + dialog.Title + " (tick " + Find.TickManager.TicksGame + "):\n" + dialog.curNode.text);
					Console.WriteLine("== Clicked: " + dialog.curNode.options[0].text);
					dialog.curNode.options[0].Activate();
				}
			}

			Console.WriteLine("== After one day: " + map.mapPawns.AllPawnsSpawned.Count + " pawns on the map, " + Find.WindowStack.Windows.Count + " windows open");
			Console.WriteLine("== Log: " + Log.Messages.Count + " messages, " + Log.Warnings.Count + " warnings, " + Log.Errors.Count + " errors");
			foreach (Letter letter in Find.LetterStack.LettersListForReading)
			{
				Console.WriteLine("Letter: " + letter.label + ": " + letter.text);
			}
			foreach (Message message in Messages.Recorded)
			{
				Console.WriteLine("Message: " + message.text);
			}
			return Log.Errors.Count == 0 ? 0 : 1;
		}
	}
}
