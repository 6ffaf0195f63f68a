/*
 * Makes the slaughter designator refuse any pawn whose def carries the trade tag LF_Beastian;
 * results already rejected, and things that aren't pawns, are left as they were.
 */
using System.Runtime.CompilerServices;
using RimWorld;
using Verse;
using System.Linq;
using HarmonyLib;
namespace LF_HarmonyPatche
{
	[HarmonyPatch(typeof(Designator_Slaughter), "CanDesignateThing")]
	internal class LFHarmony_DesignatorSlaughterException
	{
		private static void Postfix(ref AcceptanceReport __result, Thing t)
		{
			Pawn pawn = t as Pawn;
			if (__result.Accepted && pawn != null && pawn.def.tradeTags != null && pawn.def.tradeTags.Any((string x) => x == "LF_Beastian"))
			{
				__result = false;
			}
		}
	}
}
