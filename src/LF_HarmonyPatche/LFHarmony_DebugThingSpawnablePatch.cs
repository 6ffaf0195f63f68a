/*
 * Postfix on DebugThingPlaceHelper.IsDebugSpawnable with an empty body, so the original result is
 * returned as computed.
 */
using System.Runtime.CompilerServices;
using RimWorld;
using Verse;
using HarmonyLib;
namespace LF_HarmonyPatche
{
	[HarmonyPatch(typeof(DebugThingPlaceHelper), "IsDebugSpawnable")]
	internal class LFHarmony_DebugThingSpawnablePatch
	{
		private static void Postfix(ThingDef def, ref bool __result, bool allowPlayerBuildable = false)
		{
		}
	}
}
