/*
 * Changes how a bathing pawn is drawn. The prefix applies only to a living, on-map humanlike pawn
 * with the bathing hediff, outside portraits. It turns the pawn to the bathing building's rotation
 * and moves the root to the pawn's cell, at the building's altitude layer or at least layer 15. It
 * hides the body in the spring, or whenever the hot-spring body setting is off.
 */
using System;
using HarmonyLib;
using LostForest;
using RimWorld;
using UnityEngine;
using Verse;

namespace LF_HarmonyPatche
{
	[HarmonyPatch(typeof(PawnRenderer), "RenderPawnInternal", new Type[]
	{
		typeof(Vector3),
		typeof(float),
		typeof(bool),
		typeof(Rot4),
		typeof(Rot4),
		typeof(RotDrawMode),
		typeof(bool),
		typeof(bool),
		typeof(bool)

	}
	)]
	class LFHarmony_RenderPawnInternal_Prefix
	{
		private static void Prefix(PawnRenderer __instance, ref Vector3 rootLoc, ref float angle,
			ref bool renderBody, Rot4 bodyFacing, Rot4 headFacing, RotDrawMode bodyDrawType, bool portrait, bool headStump, bool invisible)
		{
			// The renderer's private pawn field is read through reflection.
			Pawn pawn = Traverse.Create(__instance).Field("pawn").GetValue<Pawn>();
			if (!portrait && pawn != null && !pawn.Dead && pawn.Map != null && pawn.RaceProps.Humanlike && pawn.health.hediffSet.HasHediff(HediffDef.Named("Hed_LFBathing"), false))
			{
				// The bathing building is the current job's second target.
				Thing bathingBuilding = pawn.CurJob.targetB.Thing;
				Rot4 rotation = bathingBuilding.Rotation;
				angle = rotation.AsAngle;
				// Buildings on layers above 15 keep their own layer; lower ones are raised to 15.
				AltitudeLayer altLayer = (AltitudeLayer)Mathf.Max((int)bathingBuilding.def.altitudeLayer, 15);
				Vector3 v = pawn.Position.ToVector3ShiftedWithAltitude(altLayer);
				Vector3 drawLoc = v;
				drawLoc.y += 0.027f;
				float baseHeadOffsetIndex = -__instance.BaseHeadOffsetAt(Rot4.South).z;
				Vector3 drawPos = rotation.FacingCell.ToVector3();
				
				rootLoc = v;
				// The small y lift draws the pawn just above the chosen altitude.
				rootLoc.y += 0.0078f;

				if (bathingBuilding.def == LFDefOf.LF_Spring)
					renderBody = false;
				// Either condition alone hides the body.
				if (!LostForestSettings.HotSpringJoyRenderBody)
					renderBody = false;
			}
		}
	}
}
