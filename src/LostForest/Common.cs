/*
 * Holds the mod's shared data and settings. CommonData groups race defs into static arrays, and
 * CommonTex loads skill and command icons at startup. LostForestSettings keeps every option in
 * static fields that its ExposeData reads and writes. LostForestMod loads those settings when it
 * is constructed and draws the settings window. That window edits the per-world join limits in
 * LF_WorldManager when a world is loaded, and the global static limits otherwise.
 */
using UnityEngine;
using Verse;
using Verse.AI;
using Verse.AI.Group;
using Verse.Sound;
using RimWorld;
using RimWorld.Planet;
using HarmonyLib;

namespace LostForest
{
	// 특정 종족 ThingDef가 복수개 있을 때 (ex. 폭시아) 관련된 작업에 사용하기 위한 Static 값 컨테이너 클래스
	public static class CommonData
	{
		/// <summary>
		/// Each array lists the race ThingDefs that share one trait, and a race may appear in
		/// several. LF_Lefca, for example, is in LefcaDefs, FirstAidLv2Defs, StunHalfResistDefs and
		/// ButcherWorseDefs.
		/// </summary>
		public static readonly ThingDef[] MaidenDefs = { LFDefOf.LF_Foxia };

		public static readonly ThingDef[] LefcaDefs = { LFDefOf.LF_Lefca };
		public static readonly ThingDef[] WolvernDefs = { LFDefOf.LF_Wolvern };
		public static readonly ThingDef[] DragoniaDefs = { LFDefOf.LF_Dragonia };

		public static readonly ThingDef[] FirstAidLv2Defs = { LFDefOf.LF_Lefca, LFDefOf.LF_Wolvern, LFDefOf.LF_PetiteServantDragon };
		/// <summary>
		/// Levels 3 and 5 are empty arrays, so no race belongs to them and a membership test
		/// against them is always false.
		/// </summary>
		public static readonly ThingDef[] FirstAidLv3Defs = { };

		public static readonly ThingDef[] FirstAidLv4Defs = { LFDefOf.LF_Foxia };

		public static readonly ThingDef[] FirstAidLv5Defs = {};

		public static readonly ThingDef[] AdrenalineBursterDefs  = { LFDefOf.LF_Glacia, LFDefOf.LF_Flammelia };
		public static readonly ThingDef[] StunHalfResistDefs     = { LFDefOf.LF_Lefca, LFDefOf.LF_Wolvern };
		public static readonly ThingDef[] StunPerfectResistDefs  = { LFDefOf.LF_Dragonia };
		public static readonly ThingDef[] NoBondDefs             = { LFDefOf.LF_PetiteServantDragon, LFDefOf.LF_Dragonia };
		public static readonly ThingDef[] ButcherWorseDefs       = { LFDefOf.LF_Foxia, LFDefOf.LF_Lefca, LFDefOf.LF_Wolvern, LFDefOf.LF_Glacia, LFDefOf.LF_Flammelia };
		/// <summary>
		/// Unlike the other arrays this one holds PawnKindDefs, so it matches a pawn's kind rather
		/// than its race ThingDef.
		/// </summary>
		public static readonly PawnKindDef[] SlaughtererAvoidDefs = { LFPawnKindDefOf.LF_Foxia, LFPawnKindDefOf.LF_Lefca, LFPawnKindDefOf.LF_Wolvern, LFPawnKindDefOf.LF_Glacia, LFPawnKindDefOf.LF_Flammelia, LFPawnKindDefOf.LF_PetiteServantDragon, LFPawnKindDefOf.LF_Dragonia };
	}

	public class LostForestMod : Mod
	{
		public LostForestSettings settings;
		/// <summary>
		/// Looks the mod up through LoadedModManager on every access rather than caching it.
		/// </summary>
		public static LostForestSettings Settings { get => LoadedModManager.GetMod<LostForestMod>().settings; }

		public LostForestMod(ModContentPack content) : base(content)
		{
			// GetSettings fills this instance from the mod's saved config. Because every
			// LostForestSettings field is static, the instance matters only as the ExposeData hook
			// that restores those statics.
			settings = GetSettings<LostForestSettings>();
		}

		/// <summary>
		/// The scroll view's inner height is fixed at 1080. scrollPos is static, so the scroll
		/// offset survives closing and reopening the window.
		/// </summary>
		static float listHeight = 1080f;
		static Vector2 scrollPos = new Vector2();

		public override void DoSettingsWindowContents(Rect inRect)
		{
			// 16 is taken off the width to leave room for the vertical scrollbar.
			Rect viewRect = new Rect(0f, 0f, inRect.width - 16f, listHeight);
			Widgets.BeginScrollView(inRect, ref scrollPos, viewRect, true);
			var list = new Listing_Standard();
			// Listing_Standard lays out rows top-down within viewRect, and Gap adds blank vertical
			// space between them.
			list.Begin(viewRect);
			list.Gap(20);

			// With a game loaded, the sliders edit that world's LF_WorldManager.JoinLimit
			// dictionary, keyed by race ThingDef. From the main menu they edit the static global
			// limits in LostForestSettings instead.
			if (Find.World != null)
			{
				var wm = Find.World.GetComponent<LF_WorldManager>();
				// 로컬 세팅
				list.Label("LFSetting_JoinLimitLocal".Translate());
				list.Label("LFSetting_JoinLimitLocalDesc".Translate());
				// When the join-limit achievement check fails, a warning line is shown. Otherwise
				// an empty label keeps the rows below in the same place.
				if (!LF_WorldManager.AchieveCheck_JoinLimit())
				{
					list.Label("LFSetting_AchievementAlert_JoinLimitLocal".Translate());
				} else list.Label("");
				list.Gap(8);
				list.Label(LFDefOf.LF_Foxia.label + " : " + wm.JoinLimit[LFDefOf.LF_Foxia]);
				// Slider returns a float in 1..8 that the cast truncates, so 3.9 stores 3 and only
				// the far right end gives 8.
				wm.JoinLimit[LFDefOf.LF_Foxia] = (int)list.Slider(wm.JoinLimit[LFDefOf.LF_Foxia], 1, 8);

				list.Gap(4);
				list.Label(LFDefOf.LF_Lefca.label + " : " + wm.JoinLimit[LFDefOf.LF_Lefca]);
				wm.JoinLimit[LFDefOf.LF_Lefca] = (int)list.Slider(wm.JoinLimit[LFDefOf.LF_Lefca], 1, 8);

				list.Gap(4);
				list.Label(LFDefOf.LF_Wolvern.label + " : " + wm.JoinLimit[LFDefOf.LF_Wolvern]);
				wm.JoinLimit[LFDefOf.LF_Wolvern] = (int)list.Slider(wm.JoinLimit[LFDefOf.LF_Wolvern], 1, 8);

				list.Gap(4);
				list.Label(LFDefOf.LF_Glacia.label + " : " + wm.JoinLimit[LFDefOf.LF_Glacia]);
				wm.JoinLimit[LFDefOf.LF_Glacia] = (int)list.Slider(wm.JoinLimit[LFDefOf.LF_Glacia], 1, 8);

				list.Gap(4);
				list.Label(LFDefOf.LF_Flammelia.label + " : " + wm.JoinLimit[LFDefOf.LF_Flammelia]);
				wm.JoinLimit[LFDefOf.LF_Flammelia] = (int)list.Slider(wm.JoinLimit[LFDefOf.LF_Flammelia], 1, 8);

				list.Gap(20);
			}
			else
			{
				// 글로벌 세팅
				list.Label("LFSetting_JoinLimitGlobal".Translate());
				list.Label("LFSetting_JoinLimitGlobalDesc".Translate());
				if (!LF_WorldManager.AchieveCheck_JoinLimit())
				{
					list.Label("LFSetting_AchievementAlert_JoinLimitGlobal".Translate());
				} else list.Label("");
				list.Gap(8);
				list.Label(LFDefOf.LF_Foxia.label + " : " + LostForestSettings.JoinLimit_Foxia);
				LostForestSettings.JoinLimit_Foxia = (int)list.Slider(LostForestSettings.JoinLimit_Foxia, 1, 8);

				list.Gap(4);
				list.Label(LFDefOf.LF_Lefca.label + " : " + LostForestSettings.JoinLimit_Lefca);
				LostForestSettings.JoinLimit_Lefca = (int)list.Slider(LostForestSettings.JoinLimit_Lefca, 1, 8);

				list.Gap(4);
				list.Label(LFDefOf.LF_Wolvern.label + " : " + LostForestSettings.JoinLimit_Wolvern);
				LostForestSettings.JoinLimit_Wolvern = (int)list.Slider(LostForestSettings.JoinLimit_Wolvern, 1, 8);

				list.Gap(4);
				list.Label(LFDefOf.LF_Glacia.label + " : " + LostForestSettings.JoinLimit_Glacia);
				LostForestSettings.JoinLimit_Glacia = (int)list.Slider(LostForestSettings.JoinLimit_Glacia, 1, 8);

				list.Gap(4);
				list.Label(LFDefOf.LF_Flammelia.label + " : " + LostForestSettings.JoinLimit_Flammelia);
				LostForestSettings.JoinLimit_Flammelia = (int)list.Slider(LostForestSettings.JoinLimit_Flammelia, 1, 8);

				list.Gap(20);
			}

			list.Label("LFSetting_GamePlay".Translate() + " :");
			list.Gap(8);
			// Checkboxes write straight into the static fields through ref, so a change takes
			// effect at once.
			list.CheckboxLabeled("LFSetting_DisallowPostBondRelation".Translate(), ref LostForestSettings.DisallowPostBondRelation);
			list.Gap(8);
			// The label shows the chosen interval plus one, followed by that index's translated
			// description. For example, index 2 picks 31 from LuminousEqUpdateIntervals and reads
			// 32.
			list.Label("LFSetting_LuminousEquipmentUpdateIntervalInd".Translate() + " :" + (LostForestSettings.LuminousEqUpdateIntervals[LostForestSettings.LuminousEquipmentUpdateInd] + 1) + " " + LostForestSettings.GetLuminousEqString());
			// Slider range 0..4 matches the five entries of LuminousEqUpdateIntervals. Because of
			// truncation, 4 is reached only at the right end.
			LostForestSettings.LuminousEquipmentUpdateInd = (int)list.Slider(LostForestSettings.LuminousEquipmentUpdateInd, 0f, 4f);
			list.Gap(8);
			list.Label("LFSetting_LuminousEqRefuelThresh".Translate() + " :" + LostForestSettings.LuminousEqRefuelThresh.ToStringPercentEmptyZero("F0"));
			// Snaps to steps of 0.05 within 0..0.8. A raw 0.337 gives 0.337 / 0.05 = 6.74, which
			// rounds to 7, and 7 times 0.05 is 0.35.
			LostForestSettings.LuminousEqRefuelThresh = Mathf.RoundToInt(list.Slider(LostForestSettings.LuminousEqRefuelThresh, 0f, 0.8f) / 0.05f) * 0.05f;

			list.Gap(20);
			list.Label("LFSetting_HotSprings".Translate() + " :");
			list.Gap(8);
			list.CheckboxLabeled("LFSetting_UpdateSpringWaterRegularly".Translate(), ref LostForestSettings.UpdateSpringWaterRegularly, null);
			list.Gap(8);
			list.CheckboxLabeled("LFSetting_RenderBodyInHotSpringJoy".Translate(), ref LostForestSettings.HotSpringJoyRenderBody, null);
			list.Gap(8);
			list.CheckboxLabeled("LFSetting_RenderSpringWaterSurface".Translate(), ref LostForestSettings.RenderSpringWaterSurface, null);
			list.Gap(8);
			list.CheckboxLabeled("LFSetting_RenderSpringWaterEdge".Translate(), ref LostForestSettings.RenderSpringWaterEdge);
			list.Gap(8);
			list.CheckboxLabeled("LFSetting_RenderHotSpringVapor".Translate(), ref LostForestSettings.RenderHotSpringVapor);
			list.Gap(8);
			list.CheckboxLabeled("LFSetting_UseColdSpringForChilling".Translate(), ref LostForestSettings.UseColdSpringForChilling);

			list.Gap(20);
			list.Label("LFSetting_UpdateNotice".Translate() + " :");
			list.Gap(8);
			list.CheckboxLabeled("LFSetting_EnableUpdateNotice".Translate(), ref LostForestSettings.UpdateNoticeIsEnabled, null);

			list.End();
			Widgets.EndScrollView();
		}

		public override string SettingsCategory() { return "LostForest"; }
	}

	public class LostForestSettings : ModSettings
	{
		/// <summary>
		/// Starting join limits per race. The settings window lets the player set the five
		/// slider-backed races anywhere from 1 to 8.
		/// </summary>
		public const int JoinLimitDefault_Foxia = 1;
		public const int JoinLimitDefault_Lefca = 1;
		public const int JoinLimitDefault_Wolvern = 1;
		public const int JoinLimitDefault_Glacia = 1;
		public const int JoinLimitDefault_Flammelia = 1;
		public const int JoinLimitDefault_PetiteServantDragon = 3;

		public static int JoinLimit_Foxia = JoinLimitDefault_Foxia;
		public static int JoinLimit_Lefca = JoinLimitDefault_Lefca;
		public static int JoinLimit_Wolvern = JoinLimitDefault_Wolvern;
		public static int JoinLimit_Glacia = JoinLimitDefault_Glacia;
		public static int JoinLimit_Flammelia = JoinLimitDefault_Flammelia;

		public static bool DisallowPostBondRelation = false;

		/// <summary>
		/// Index into LuminousEqUpdateIntervals, with valid range 0..4; the default 2 selects 31.
		/// </summary>
		public static int LuminousEquipmentUpdateInd = 2;
		/// <summary>
		/// Fraction in 0..0.8, kept to multiples of 0.05 by the settings slider.
		/// </summary>
		public static float LuminousEqRefuelThresh = 0.2f;
		public static readonly int[] LuminousEqUpdateIntervals = new int[] { 7, 15, 31, 63, 127 };

		public static bool UpdateSpringWaterRegularly = true;
		public static bool HotSpringJoyRenderBody = true;
		public static bool RenderSpringWaterSurface = true;
		public static bool RenderSpringWaterEdge = false;
		public static bool RenderHotSpringVapor = true;
		public static bool UseColdSpringForChilling = false;

		public static bool IGNImode = false;

		public static string VersionLabel;
		public static bool UpdateNoticeIsEnabled = true;

		/// <summary>
		/// Loading and saving both go through these same calls, so one method restores the statics
		/// on load and writes them on save.
		/// </summary>
		public override void ExposeData()
		{
			base.ExposeData();
			
			// Each key string is what the config file stores, and renaming one makes existing
			// configs load that field's default instead. These keys say Global because the
			// per-world limits are kept by LF_WorldManager.
			Scribe_Values.Look(ref JoinLimit_Foxia, "LFSetting_JoinLimitGlobal_Foxia", JoinLimitDefault_Foxia);
			Scribe_Values.Look(ref JoinLimit_Lefca, "LFSetting_JoinLimitGlobal_Lefca", JoinLimitDefault_Lefca);
			Scribe_Values.Look(ref JoinLimit_Wolvern, "LFSetting_JoinLimitGlobal_Wolvern", JoinLimitDefault_Wolvern);
			Scribe_Values.Look(ref JoinLimit_Glacia, "LFSetting_JoinLimitGlobal_Glacia", JoinLimitDefault_Glacia);
			Scribe_Values.Look(ref JoinLimit_Flammelia, "LFSetting_JoinLimitGlobal_Flammelia", JoinLimitDefault_Flammelia);

			Scribe_Values.Look(ref DisallowPostBondRelation, "LFSetting_DisallowPostBondRelation", false);

			Scribe_Values.Look(ref LuminousEquipmentUpdateInd, "LFSetting_LuminousEquipmentUpdateIntervalInd", 2);
			Scribe_Values.Look(ref LuminousEqRefuelThresh, "LuminousEqRefuelThresh", 0.2f);

			Scribe_Values.Look(ref UpdateSpringWaterRegularly, "LFSetting_UpdateSpringWaterRegularly", true);
			Scribe_Values.Look(ref HotSpringJoyRenderBody, "LFSetting_RenderBodyInHotSpringJoy", true);
			Scribe_Values.Look(ref RenderSpringWaterSurface, "LFSetting_RenderSpringWaterSurface", true);
			Scribe_Values.Look(ref RenderSpringWaterEdge, "LFSetting_RenderSpringWaterEdge", false);
			Scribe_Values.Look(ref RenderHotSpringVapor, "LFSetting_RenderHotSpringVapor", true);
			Scribe_Values.Look(ref UseColdSpringForChilling, "LFSetting_UseColdSpringForChilling", false);

			// VersionLabel and the notice toggle are stored alongside the options, but the window
			// exposes only the toggle.
			Scribe_Values.Look(ref VersionLabel, "LFSetting_VersionLabel", "");
			Scribe_Values.Look(ref UpdateNoticeIsEnabled, "LFSetting_UpdateNoticeBool", true);
		}
		public static string GetLuminousEqString()
		{
			// Maps the interval index to its translated description. Any index outside 0..4 gets a
			// fixed English error string instead of throwing.
			switch(LuminousEquipmentUpdateInd)
			{
				case 2: return "LFSetting_LumiEq2".Translate();
				case 0: return "LFSetting_LumiEq0".Translate();
				case 1: return "LFSetting_LumiEq1".Translate();
				case 3: return "LFSetting_LumiEq3".Translate();
				case 4: return "LFSetting_LumiEq4".Translate();
				default: return "index out error in LostForestSetting::GetLuminousEqString()";
			}
		}
	}

	/// <summary>
	/// The attribute makes RimWorld run this class's static initializer during startup on the main
	/// thread, where ContentFinder can load textures. Each path is looked up under the mod's
	/// Textures folder.
	/// </summary>
	[StaticConstructorOnStartup]
	public static class CommonTex
	{
		public static Texture2D skill_FirstAid_1_Novice = ContentFinder<Texture2D>.Get("System/SkillIcon/FirstAid_1_Novice");
		public static Texture2D skill_FirstAid_2_Apprentice = ContentFinder<Texture2D>.Get("System/SkillIcon/FirstAid_2_Apprentice");
		public static Texture2D skill_FirstAid_3_Adept = ContentFinder<Texture2D>.Get("System/SkillIcon/FirstAid_3_Adept");
		public static Texture2D skill_FirstAid_4_Expert = ContentFinder<Texture2D>.Get("System/SkillIcon/FirstAid_4_Expert");
		public static Texture2D skill_FirstAid_5_Master = ContentFinder<Texture2D>.Get("System/SkillIcon/FirstAid_5_Master");
		public static Texture2D skill_FirstAid_Cancel = ContentFinder<Texture2D>.Get("System/SkillIcon/FirstAid_Cancel");

		public static Texture2D skill_AdrenalineBurst_OFF_GH = ContentFinder<Texture2D>.Get("System/SkillIcon/AdrenalineBurst_ToggleOFF_Glacia");
		public static Texture2D skill_AdrenalineBurst_ON_GH = ContentFinder<Texture2D>.Get("System/SkillIcon/AdrenalineBurst_ToggleON_Glacia");
		public static Texture2D skill_AdrenalineBurst_OFF_FH = ContentFinder<Texture2D>.Get("System/SkillIcon/AdrenalineBurst_ToggleOFF_Flammelia");
		public static Texture2D skill_AdrenalineBurst_ON_FH = ContentFinder<Texture2D>.Get("System/SkillIcon/AdrenalineBurst_ToggleON_Flammelia");
		public static Texture2D skill_AnimalRetreat = ContentFinder<Texture2D>.Get("System/SkillIcon/Retreat");
		public static Texture2D stopParty = ContentFinder<Texture2D>.Get("System/StopParty");
		public static Texture2D tempLower = ContentFinder<Texture2D>.Get("System/TempLower");
		public static Texture2D tempRaise = ContentFinder<Texture2D>.Get("System/TempRaise");
	}
}
