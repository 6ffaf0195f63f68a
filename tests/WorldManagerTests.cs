/*
 * Covers the LF_WorldManager world component: its setup in FinalizeInit, saving and loading
 * through ExposeData, the update notice dialog, and the join-limit achievement. The notice needs
 * FinalizeInit to have run with UpdateNoticeIsEnabled on, plus a seeded random state. Settings
 * changed here are static, so the tests put them back.
 */
using System.IO;
using System.Linq;
using RimWorld;
using Verse;
using Xunit;

namespace LostForest.Tests
{
	public class WorldManagerTests : HostTest
	{
		[Fact]
		public void FinalizeInitTurnsTheNoticeOnForANewVersionAndRebuildsMissingLimits()
		{
			Host.NewGame();
			LF_WorldManager wm = Find.World.GetComponent<LF_WorldManager>();
			LostForestSettings.VersionLabel = "0.9";
			LostForestSettings.UpdateNoticeIsEnabled = false;
			wm.JoinLimit = null;
			// An older version label makes FinalizeInit set the label to "1.0" and turn the notice
			// on. It also rebuilds the null limits, giving 3 for the servant dragon, and logs the
			// rebuild.
			wm.FinalizeInit();
			Assert.Equal("1.0", LostForestSettings.VersionLabel);
			Assert.True(LostForestSettings.UpdateNoticeIsEnabled);
			Assert.Equal(3, wm.JoinLimit[LFDefOf.LF_PetiteServantDragon]);
			Assert.Contains("LF_JoinLimit on this world initialized.", Log.Messages);
		}

		[Fact]
		public void ExposeDataSavesAndLoadsTheQuestStageSpawnStateQueueTickAndLimits()
		{
			Host.NewGame();
			LF_WorldManager wm = Find.World.GetComponent<LF_WorldManager>();
			wm.QuestStage_GaitOfAncientOne = 1;
			wm.DragoniaSpawnState = 5;
			wm.LastTick_QuestQueued_GaitOfAncientOne = 1234;
			wm.JoinLimit[LFDefOf.LF_Lefca] = 4;
			// Saves to a temp file, then loads into a fresh manager. The loaded limits hold six
			// entries, including the changed Lefca value.
			string path = Path.GetTempFileName();
			Scribe.saver.InitSaving(path, "world");
			wm.ExposeData();
			Scribe.saver.FinalizeSaving();

			LF_WorldManager loaded = new LF_WorldManager(Find.World);
			Scribe.loader.InitLoading(path);
			loaded.ExposeData();
			Scribe.loader.FinalizeLoading();
			Assert.Equal(1, loaded.QuestStage_GaitOfAncientOne);
			Assert.Equal(5, loaded.DragoniaSpawnState);
			Assert.Equal(1234, loaded.LastTick_QuestQueued_GaitOfAncientOne);
			Assert.Equal(4, loaded.JoinLimit[LFDefOf.LF_Lefca]);
			Assert.Equal(6, loaded.JoinLimit.Count);
		}

		private static Dialog_LFUpdateNote TickToNotice()
		{
			// Seeding fixes the timing: no window is open after 511 ticks, and the notice opens
			// after one more.
			UnityEngine.Random.InitState(1);
			Host.Tick(511);
			Assert.Empty(Find.WindowStack.Windows);
			Host.Tick(1);
			return Assert.IsType<Dialog_LFUpdateNote>(Assert.Single(Find.WindowStack.Windows));
		}

		[Fact]
		public void TheUpdateNoticeOpensAtTick512PausesTheGameAndOkClosesItForThisGame()
		{
			Host.NewGame();
			LostForestSettings.UpdateNoticeIsEnabled = true;
			Find.World.GetComponent<LF_WorldManager>().FinalizeInit();
			Dialog_LFUpdateNote note = TickToNotice();
			Assert.Contains("LostForest updated to 1.0", note.curNode.text);
			Assert.Contains("txt_LFUpdateInfo_1_0", note.curNode.text);
			// The open notice pauses the game, so 100 more ticks leave the game at 512.
			Host.Tick(100);
			Assert.Equal(512, Find.TickManager.TicksGame);
			note.curNode.options[0].Activate();
			Assert.Empty(Find.WindowStack.Windows);
			// After OK, the game runs on to 1536 with no second notice, and the setting stays on.
			Host.Tick(1024);
			Assert.Equal(1536, Find.TickManager.TicksGame);
			Assert.Empty(Find.WindowStack.Windows);
			Assert.True(LostForestSettings.UpdateNoticeIsEnabled);
		}

		[Fact]
		public void TheSecondOptionAlsoTurnsTheNoticeOffInTheSettings()
		{
			Host.NewGame();
			LostForestSettings.UpdateNoticeIsEnabled = true;
			Find.World.GetComponent<LF_WorldManager>().FinalizeInit();
			// The second option turns the setting off, so a new game reaches 1536 ticks with no
			// notice. The setting is put back afterwards.
			TickToNotice().curNode.options[1].Activate();
			Assert.False(LostForestSettings.UpdateNoticeIsEnabled);
			Host.NewGame();
			Host.Tick(1536);
			Assert.Empty(Find.WindowStack.Windows);
			LostForestSettings.UpdateNoticeIsEnabled = true;
		}

		[Fact]
		public void TheAchievementHoldsOnlyWithEveryLimitAtOneAndNoRaceAboveIt()
		{
			Host.NoGame();
			// Without a game, the check passes only while every limit, Glacia's included, is 1.
			Assert.True(LF_WorldManager.AchieveCheck_JoinLimit());
			LostForestSettings.JoinLimit_Glacia = 2;
			Assert.False(LF_WorldManager.AchieveCheck_JoinLimit());
			LostForestSettings.JoinLimit_Glacia = 1;

			Host.NewGame();
			LF_WorldManager wm = Find.World.GetComponent<LF_WorldManager>();
			// With a game, one player Foxia passes and a second one fails, leaving AchieveUpdate
			// at state 0. Destroying the first spawned pawn does not make the check pass again.
			Host.Spawn(LFPawnKindDefOf.LF_Foxia, new IntVec3(3, 0, 3), Faction.OfPlayer);
			Assert.True(LF_WorldManager.AchieveCheck_JoinLimit());
			Host.Spawn(LFPawnKindDefOf.LF_Foxia, new IntVec3(5, 0, 3), Faction.OfPlayer);
			Assert.False(LF_WorldManager.AchieveCheck_JoinLimit());
			wm.AchieveUpdate();
			Assert.Equal(0, wm.AchieveState);
			Find.CurrentMap.mapPawns.AllPawnsSpawned.First().Destroy();
			Assert.False(LF_WorldManager.AchieveCheck_JoinLimit());
		}
	}
}
