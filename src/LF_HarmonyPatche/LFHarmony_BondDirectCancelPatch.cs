/*
 * Stops Pawn_RelationsTracker.AddDirectRelation from adding a Bond relation when the tracker's own
 * pawn, not otherPawn, has a def in CommonData.NoBondDefs, and logs the refusal; other relation
 * kinds always pass through.
 */
using System.Runtime.CompilerServices;
using RimWorld;
using Verse;
using System.Linq;
using HarmonyLib;
using LostForest;
namespace LF_HarmonyPatche
{
	[HarmonyPatch(typeof(Pawn_RelationsTracker), "AddDirectRelation")]
	internal class LFHarmony_BondDirectCancelPatch
	{
		private static bool Prefix(PawnRelationDef def, Pawn otherPawn, Pawn ___pawn)
		{
			bool result;
			if (def == PawnRelationDefOf.Bond && CommonData.NoBondDefs.Any((ThingDef x) => x == ___pawn.def))
			{
				Log.Message("Cannot add direct bond relation with " + ___pawn.Label, false);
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
