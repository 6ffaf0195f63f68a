/*
 * Checks that the mod loads cleanly and that a full day with its races runs without any logged
 * error.
 */
using System.Linq;
using System.Reflection;
using HarmonyLib;
using RimWorld;
using Verse;
using Xunit;

namespace LostForest.Tests
{
	public class StartTests : HostTest
	{
		[Fact]
		public void LoadingBindsEveryDefOfAppliesEveryPatchAndLoadsTheStaticGraphics()
		{
			Assert.Empty(Host.LoadErrors);
			var defOfFields = typeof(LostForestMod).Assembly.GetTypes().Where(t => t.IsDefined(typeof(DefOf), false)).SelectMany(t => t.GetFields(BindingFlags.Public | BindingFlags.Static)).ToList();
			// There must be 107 static DefOf fields, each of them bound. There must also be 29
			// methods carrying patches from the "LostForest.HarmonyPatch" owner.
			Assert.Equal(107, defOfFields.Count);
			Assert.All(defOfFields, f => Assert.NotNull(f.GetValue(null)));
			var patched = Harmony.GetAllPatchedMethods().Where(m => Harmony.GetPatchInfo(m).Owners.Contains("LostForest.HarmonyPatch")).ToList();
			Assert.Equal(29, patched.Count);
			Assert.DoesNotContain(Host.LoadWarnings, w => w.Contains("failed"));
			Assert.NotNull(CommonTex.stopParty);
			Assert.NotNull(LoadedModManager.GetMod<LostForestMod>().settings);
		}

		[Fact]
		public void ADayWithTheSevenRacesRunsWithoutAnError()
		{
			Map map = Host.NewGame();
			// Stage 200 lifts the questline block that otherwise refuses a Dragonia spawn.
			Find.World.GetComponent<LF_WorldManager>().QuestStage_GaitOfAncientOne = 200;
			var kinds = DefDatabase<PawnKindDef>.AllDefs.Where(k => k.defName.StartsWith("LF_")).ToList();
			for (int i = 0; i < kinds.Count; i++)
			{
				Host.Spawn(kinds[i], new IntVec3(5 + i * 3, 0, 10), Faction.OfPlayer);
			}
			// After 60000 ticks, all seven spawned pawns remain and nothing has been logged as an
			// error.
			Host.Tick(60000);
			Assert.Empty(Log.Errors);
			Assert.Equal(7, map.mapPawns.AllPawnsSpawned.Count);
		}
	}
}
