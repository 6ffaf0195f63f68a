/*
 * Drives the mod's settings window through DoSettingsWindowContents, feeding it queued slider
 * values and checkbox clicks and reading back the drawn labels and the static settings. Without a
 * game, the window edits the global LostForestSettings, which are written to the config folder and
 * read back through Scribe. With a game, the join-limit sliders edit the world's LF_WorldManager
 * instead.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Verse;
using Xunit;

namespace LostForest.Tests
{
	public class SettingsTests : HostTest
	{
		private static LostForestMod Mod => LoadedModManager.GetMod<LostForestMod>();

		/// <summary>
		/// Draws the window once on a cleared label list and returns the label values in draw
		/// order.
		/// </summary>
		private static string[] Draw()
		{
			Widgets.Labels.Clear();
			Mod.DoSettingsWindowContents(new Rect(0f, 0f, 860f, 640f));
			return Widgets.Labels.Select(l => l.Value).ToArray();
		}

		/// <summary>
		/// Puts all five join limits back to 1, the global Foxia value that the world test expects.
		/// </summary>
		private static void ResetLimits()
		{
			LostForestSettings.JoinLimit_Foxia = LostForestSettings.JoinLimit_Lefca = LostForestSettings.JoinLimit_Wolvern = 1;
			LostForestSettings.JoinLimit_Glacia = LostForestSettings.JoinLimit_Flammelia = 1;
		}

		[Fact]
		public void WithoutAWorldTheWindowEditsTheGlobalSettingsWhichSaveAndLoadBack()
		{
			Host.NoGame();
			try
			{
				Assert.Contains("", Draw());
				// The values are used in slider order: 3.7, 0 and 9 become Foxia 3, Lefca 1 and
				// Wolvern 8, the two 1s stay, 4 sets the update index, and 0.23 is stored as 0.25.
				foreach (float value in new[] { 3.7f, 0f, 9f, 1f, 1f, 4f, 0.23f })
				{
					Listing_Standard.QueuedSliderValues.Enqueue(value);
				}
				Listing_Standard.QueuedCheckboxClicks.Add("LFSetting_DisallowPostBondRelation");
				Listing_Standard.QueuedCheckboxClicks.Add("LFSetting_RenderSpringWaterEdge");
				string[] labels = Draw();
				Assert.Equal(new[] { 3, 1, 8, 1, 1 }, new[] { LostForestSettings.JoinLimit_Foxia, LostForestSettings.JoinLimit_Lefca, LostForestSettings.JoinLimit_Wolvern, LostForestSettings.JoinLimit_Glacia, LostForestSettings.JoinLimit_Flammelia });
				Assert.Equal(4, LostForestSettings.LuminousEquipmentUpdateInd);
				Assert.Equal(0.25f, LostForestSettings.LuminousEqRefuelThresh, 4);
				// The label drawn in the same pass still shows the old index, 32 and LumiEq2; the
				// next pass shows 128 and LumiEq4.
				Assert.Contains("LFSetting_LuminousEquipmentUpdateIntervalInd :32 LFSetting_LumiEq2", labels);
				Assert.True(LostForestSettings.DisallowPostBondRelation);
				Assert.True(LostForestSettings.RenderSpringWaterEdge);
				Assert.Contains("LFSetting_AchievementAlert_JoinLimitGlobal", Draw());
				Assert.Contains("LFSetting_LuminousEquipmentUpdateIntervalInd :128 LFSetting_LumiEq4", Draw());

				// After the settings are written, the limits and one checkbox are changed. Loading
				// the file back restores Foxia 3, Wolvern 8, the checkbox and 0.25.
				Mod.WriteSettings();
				ResetLimits();
				LostForestSettings.DisallowPostBondRelation = false;
				Scribe.loader.InitLoading(Path.Combine(GenFilePaths.ConfigFolderPath, "Mod_LostForest_LostForestSettings.xml"));
				new LostForestSettings().ExposeData();
				Scribe.loader.FinalizeLoading();
				Assert.Equal(3, LostForestSettings.JoinLimit_Foxia);
				Assert.Equal(8, LostForestSettings.JoinLimit_Wolvern);
				Assert.True(LostForestSettings.DisallowPostBondRelation);
				Assert.Equal(0.25f, LostForestSettings.LuminousEqRefuelThresh, 4);
			}
			finally
			{
				// The settings are static and outlive the test, so every changed value is put back
				// even when an assertion fails.
				ResetLimits();
				LostForestSettings.DisallowPostBondRelation = false;
				LostForestSettings.RenderSpringWaterEdge = false;
				LostForestSettings.LuminousEquipmentUpdateInd = 2;
				LostForestSettings.LuminousEqRefuelThresh = 0.2f;
			}
		}

		[Fact]
		public void WithAWorldTheWindowEditsTheWorldsLimits()
		{
			Host.NewGame();
			LF_WorldManager wm = Find.World.GetComponent<LF_WorldManager>();
			// With a world, the local alert label is absent until the Foxia slider moves. The
			// value 2 goes into the world's JoinLimit, while the global Foxia limit stays at 1.
			Assert.DoesNotContain("LFSetting_AchievementAlert_JoinLimitLocal", Draw());
			Listing_Standard.QueuedSliderValues.Enqueue(2f);
			Draw();
			Assert.Equal(2, wm.JoinLimit[LFDefOf.LF_Foxia]);
			Assert.Equal(1, LostForestSettings.JoinLimit_Foxia);
			Assert.Contains("LFSetting_AchievementAlert_JoinLimitLocal", Draw());
		}
	}
}
