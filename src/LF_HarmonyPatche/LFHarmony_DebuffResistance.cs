/*
 * Makes LF_Dragonia pawns immune to most hediffs by cancelling Pawn_HealthTracker.AddHediff.
 * Prefix asks HasResistFor, which lets through only structural hediffs (missing, implanted or
 * added parts), the listed common injuries, the listed mod hediffs, and a few flesh conditions.
 * FleshHediffAllowedFor judges those flesh conditions from the pawn's current state. No other race
 * is ever affected.
 */
using System;
using System.Runtime.CompilerServices;
using RimWorld;
using Verse;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Verse.AI;
using HarmonyLib;
using LostForest;
namespace LF_HarmonyPatche
{

	[HarmonyPatch(typeof(Pawn_HealthTracker), "AddHediff", new Type[]
	{
		typeof(Hediff),
		typeof(BodyPartRecord),
		typeof(DamageInfo?),
		typeof(DamageWorker.DamageResult)
	})]
	internal class LFHarmony_DebuffResistance
	{
		private static bool Prefix(Pawn ___pawn, Hediff hediff, BodyPartRecord part = null, DamageInfo? dinfo = null, DamageWorker.DamageResult result = null)
		{
			bool runOriginal;
			// A tracker with no pawn is left to the original method.
			if (___pawn == null)
			{
				runOriginal = true;
			}
			else
			{
				if (LFHarmony_DebuffResistance.HasResistFor(___pawn, hediff, part, dinfo, result))
				{
					if (LostForestSettings.IGNImode)
					{
						Log.Message(___pawn.Label + "に" + hediff.Label + "の状態異常は効かない", false);
					}
					// Returning false skips AddHediff, so the hediff is never attached.
					return false;
				}
				runOriginal = true;
			}
			return runOriginal;
		}

		private static bool HasResistFor(Pawn pawn, Hediff hediff, BodyPartRecord part = null, DamageInfo? dinfo = null, DamageWorker.DamageResult result = null)
		{
			if (pawn.def == LFDefOf.LF_Dragonia)
			{
				// A hediff is resisted only if it matches none of the allowed groups. Anesthetic,
				// for example, is neither structural nor listed, so FleshHediffAllowedFor alone
				// decides it.
				if (!(hediff is Hediff_MissingPart) && !(hediff is Hediff_Implant) && !(hediff is Hediff_AddedPart) && !LFHarmony_DebuffResistance.CommonInjuries.Any((HediffDef x) => x == hediff.def) && !LFHarmony_DebuffResistance.PlayerFactionHediffs.Any((HediffDef x) => x == hediff.def) && !LFHarmony_DebuffResistance.FleshHediffAllowedFor(pawn, hediff))
				{
					return true;
				}
			}
			return false;
		}

		// Non-flesh races get false here, so for them only the part types and lists above let a
		// hediff through.
		private static bool FleshHediffAllowedFor(Pawn pawn, Hediff hediff)
		{
			bool result;
			if (pawn.RaceProps.IsFlesh)
			{
				bool anestheticAllowed = hediff.def == HediffDefOf.Anesthetic;
				if (anestheticAllowed)
				{
					// Anesthetic is allowed only for a player-faction pawn whose current job is
					// LayDown while it lies in bed or normally on the ground.
					anestheticAllowed = (pawn.Faction != null && pawn.Faction.IsPlayer && pawn.CurJob != null && pawn.CurJobDef == JobDefOf.LayDown && (pawn.jobs.posture == PawnPosture.LayingInBed || pawn.jobs.posture == PawnPosture.LayingOnGroundNormal));
				}
				bool bloodLossAllowed = hediff.def == HediffDefOf.BloodLoss;
				if (bloodLossAllowed)
				{
					HediffSet hediffSet = pawn.health.hediffSet;
					// This is a lifted nullable comparison, so a null hediff set compares false.
					// For example, a total bleed rate of 0.05 blocks BloodLoss, while 0.2 allows
					// it.
					bloodLossAllowed = (((hediffSet != null) ? new float?(hediffSet.BleedRateTotal) : default(float?)) >= 0.1f);
				}
				bool malnutritionAllowed = hediff.def == HediffDefOf.Malnutrition;
				if (malnutritionAllowed)
				{
					Pawn_NeedsTracker needs = pawn.needs;
					if (needs == null)
					{
						malnutritionAllowed = false;
					}
					else
					{
						float? curLevel = needs.food?.CurLevel;
						// Malnutrition passes only once the food need is at 0 or below; a missing
						// needs tracker or food need blocks it.
						malnutritionAllowed = curLevel == null ? false : curLevel.GetValueOrDefault() <= 0f;
					}
				}
				result = (anestheticAllowed || bloodLossAllowed || malnutritionAllowed);
			}
			else
			{
				result = false;
			}
			return result;
		}

		// Both lists are filled once, when the class is first initialized, from the DefOf fields
		// as they stand at that moment.
		private static List<HediffDef> CommonInjuries = new List<HediffDef>
		{
			HediffDefOf.Bite,
			HediffDefOf.Bruise,
			HediffDefOf.Burn,
			LFHediffDefOf.Crack,
			LFHediffDefOf.Crush,
			HediffDefOf.Cut,
			LFHediffDefOf.Frostbite,
			HediffDefOf.Gunshot,
			HediffDefOf.Misc,
			HediffDefOf.Scratch,
			HediffDefOf.Shredded,
			HediffDefOf.Stab,
			HediffDefOf.SurgicalCut
		};

		// These are let through for the affected race whatever the pawn's faction, since no
		// faction test is made here.
		private static List<HediffDef> PlayerFactionHediffs = new List<HediffDef>
		{
			LFHediffDefOf.HedOmikuji,
			LFHediffDefOf.HedMysteriousHerb,
			LFHediffDefOf.HedNutChocolate,
			LFHediffDefOf.Hed_ColdSpringCoolness,
			LFHediffDefOf.Hed_HotSpringWarmth,
			LFHediffDefOf.Hed_LFGuardianPride,
			LFHediffDefOf.Hed_LFSolidLoyalty,
			LFHediffDefOf.Hed_LFPureBloodOfAzureDrarr,
			LFHediffDefOf.Hed_LFEyeOfTheDrarrAzure
		};
	}
}
