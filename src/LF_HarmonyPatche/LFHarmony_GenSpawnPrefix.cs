/*
 * Vetoes the spawning of pawns that LF_WorldManager.UniqueSpawnForbidden rejects for this def,
 * thing, cell and map, and logs the refusal; all other things spawn normally.
 */
using System;
using System.Runtime.CompilerServices;
using RimWorld;
using Verse;
using System.Reflection.Emit;
using HarmonyLib;
using LostForest;
namespace LF_HarmonyPatche
{
	[HarmonyPatch(typeof(GenSpawn), "Spawn", new Type[]
	{
		typeof(Thing),
		typeof(IntVec3),
		typeof(Map),
		typeof(Rot4),
		typeof(WipeMode),
		typeof(bool)
	})]
	internal class LFHarmony_GenSpawnPrefix
	{
		private static bool Prefix(Thing newThing, IntVec3 loc, Map map, Rot4 rot, WipeMode wipeMode = WipeMode.Vanish, bool respawningAfterLoad = false)
		{
			bool result;
			if (newThing is Pawn && LF_WorldManager.UniqueSpawnForbidden(newThing.def, newThing, new IntVec3?(loc), map))
			{
				Log.Message(newThing.Label + "'s spawn is forbidden.", false);
				// Skipping GenSpawn.Spawn leaves its Thing result at the default, null, so callers
				// receive null.
				result = false;
			}
			else
			{
				result = true;
			}
			return result;
		}
	}
}
