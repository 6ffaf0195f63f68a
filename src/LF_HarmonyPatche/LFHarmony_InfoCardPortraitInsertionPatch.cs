/*
 * Before the info card is filled in, draws a portrait texture for any pawn whose kind def name
 * matches a key in LFICPortrait.Portraits; the original card is always drawn afterwards.
 */
using System.Runtime.CompilerServices;
using RimWorld;
using Verse;
using UnityEngine;
using HarmonyLib;
using LostForest;
namespace LF_HarmonyPatche
{
	[HarmonyPatch(typeof(Dialog_InfoCard), "FillCard")]
	internal class LFHarmony_InfoCardPortraitInsertionPatch
	{
		private static bool Prefix(Rect cardRect, Dialog_InfoCard __instance, Thing ___thing)
		{
			Pawn pawn = ___thing as Pawn;
			bool result;
			if (pawn == null)
			{
				result = true;
			}
			else
			{
				LFICPData lficpdata = LFICPortrait.Portraits.Find((LFICPData x) => x.key == pawn.kindDef.defName);
				if (lficpdata != null)
				{
					Rect position = cardRect.AtZero();
					position.width = 384f;
					position.height = 576f;
					// The portrait is a fixed 384×576 box centred on the card's three-quarter mark
					// and shifted 18 to the right. For a card 800 wide, x = 600 − 192 + 18 = 426.
					position.x = cardRect.width * 0.75f - position.width / 2f + 18f;
					position.y = cardRect.center.y - position.height / 2f;
					GUI.DrawTexture(position, lficpdata.tex2D, ScaleMode.ScaleAndCrop, true);
				}
				result = true;
			}
			return result;
		}
	}
}
