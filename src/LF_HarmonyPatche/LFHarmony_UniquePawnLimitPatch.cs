/*
 * Logs a notice when ThingMaker.MakeThing is asked for a def that
 * LF_WorldManager.UniqueSpawnForbidden rejects, with a separate message for LF_Dragonia. The
 * prefix always returns true, so the thing is still made.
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
	[HarmonyPatch(typeof(ThingMaker), "MakeThing", new Type[]
	{
		typeof(ThingDef),
		typeof(ThingDef)
	})]
	internal class LFHarmony_UniquePawnLimitPatch
	{
		private static bool Prefix(ref ThingDef def, ThingDef stuff = null)
		{
			// UniqueSpawnForbidden is called with the def alone, with no thing, cell or map.
			if (def != LFDefOf.LF_Dragonia || !LF_WorldManager.UniqueSpawnForbidden(def, null, null, null))
			{
				if (LF_WorldManager.UniqueSpawnForbidden(def, null, null, null))
				{
					Log.Message("Generation of new " + def.defName + " is prohibited.", false);
				}
			}
			else
			{
				Log.Message(def.defName + " is unique one on the world.", false);
			}
			return true;
		}
	}
}
