/*
 * Cancels StunHandler.Notify_DamageApplied for pawns of certain races, so the original handler
 * doesn't run for that damage. The checks run in order. Defs in StunPerfectResistDefs always
 * resist, StunHalfResistDefs resist on a 50% roll, and AdrenalineBursterDefs resist only while
 * they have Hed_LFAdrenalineBurst. Parents that aren't pawns are untouched.
 */
using System.Runtime.CompilerServices;
using RimWorld;
using Verse;
using System.Linq;
using Verse.AI;
using HarmonyLib;
using LostForest;
namespace LF_HarmonyPatche
{
	[HarmonyPatch(typeof(StunHandler), "Notify_DamageApplied")]
	internal class LFHarmony_StunResistance
	{
		private static bool Prefix(DamageInfo dinfo, StunHandler __instance)
		{
			Pawn pawn = __instance.parent as Pawn;
			bool result;
			if (pawn == null)
			{
				result = true;
			}
			else
			{
				if (CommonData.StunPerfectResistDefs.Any((ThingDef x) => x == pawn.def))
				{
					if (LostForestSettings.IGNImode)
					{
						Log.Message(pawn.Label + "にスタンは効かない", false);
					}
					result = false;
				}
				else
				{
					// Rand.Chance(0.5f) is rolled only for half-resistant defs, so on average
					// every second hit is ignored.
					if (CommonData.StunHalfResistDefs.Any((ThingDef x) => x == pawn.def) && Rand.Chance(0.5f))
					{
						if (LostForestSettings.IGNImode)
						{
							Log.Message(pawn.Label + "にスタンは効かない", false);
						}
						result = false;
					}
					else
					{
						if (CommonData.AdrenalineBursterDefs.Any((ThingDef x) => x == pawn.def) && pawn.health.hediffSet != null && pawn.health.hediffSet.HasHediff(LFHediffDefOf.Hed_LFAdrenalineBurst, false))
						{
							if (LostForestSettings.IGNImode)
							{
								Log.Message(pawn.Label + "にスタンは効かない", false);
							}
							result = false;
						}
						else
						{
							result = true;
						}
					}
				}
			}
			return result;
		}
	}
}
