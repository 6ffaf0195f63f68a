/*
 * Cancels TryStartMentalState for every LF_Dragonia pawn, so no mental state starts and the
 * skipped method's bool result stays at its default, false. With IGNImode set, each refusal is
 * logged. Other pawns, and a handler with no pawn, proceed normally.
 */
using System.Runtime.CompilerServices;
using RimWorld;
using Verse;
using Verse.AI;
using HarmonyLib;
using LostForest;

namespace LF_HarmonyPatche
{
	[HarmonyPatch(typeof(MentalStateHandler), "TryStartMentalState")]
	internal class LFHarmony_MentalStateResistance
	{
		private static bool Prefix(Pawn ___pawn, MentalStateDef stateDef, string reason = null, bool forceWake = false, bool causedByMood = false, Pawn otherPawn = null, bool transitionSilently = false)
		{
			bool result;
			if (___pawn == null)
			{
				result = true;
			}
			else
			{
				if (___pawn.def == LFDefOf.LF_Dragonia)
				{
					if (LostForestSettings.IGNImode)
					{
						Log.Message(___pawn.Label + "に精神異常は効かない", false);
					}
					result = false;
				}
				else
				{
					result = true;
				}
			}
			return result;
		}
	}
}
