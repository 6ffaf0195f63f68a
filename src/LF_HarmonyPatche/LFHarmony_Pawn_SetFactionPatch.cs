/*
 * When an animal that LF_WorldManager.JoinLimitIsOver flags would join the player, swaps the
 * requested faction for its current one. SetFaction still runs but leaves the animal where it was;
 * all other faction changes pass through.
 */
using System;
using System.Runtime.CompilerServices;
using RimWorld;
using Verse;
using HarmonyLib;
using LostForest;
namespace LF_HarmonyPatche
{

	[HarmonyPatch(typeof(Pawn), "SetFaction", new Type[]
	{
		typeof(Faction),
		typeof(Pawn)
	})]
	internal class LFHarmony_Pawn_SetFactionPatch
	{
		private static bool Prefix(Pawn __instance, ref Faction newFaction, Pawn recruiter = null)
		{
			if (newFaction == Faction.OfPlayer && __instance.RaceProps.Animal && LF_WorldManager.JoinLimitIsOver(__instance))
			{
				Log.Message(__instance.Label + " cannot join player faction any more.", false);
				newFaction = __instance.Faction;
			}
			return true;
		}
	}
}
