/*
 * Checks the joy givers and job drivers that send colonists to bathe in hot and cold springs, and
 * the float-menu drill job that turns a drill into a hot spring. Tests build spring cells with
 * MakeSpring, ask a JoyGiver for a job, start it and tick the host. They then read position,
 * hediffs, posture, apparel graphics, joy and the driver report. Rain, roofing, temperature and a
 * static setting decide whether any spring is chosen.
 */
using System.Linq;
using RimWorld;
using Verse;
using Verse.AI;
using Xunit;

namespace LostForest.Tests
{
	public class SpringJoyTests : HostTest
	{
		private static JoyGiver Giver(string defName) => DefDatabase<JoyGiverDef>.GetNamed(defName).Worker;

		/// <summary>
		/// Resolving graphics after putting on the shirt gives one apparel graphic, so the bathing
		/// test can see it hidden and then restored.
		/// </summary>
		private static Pawn ColonistWithShirt(IntVec3 cell)
		{
			Pawn colonist = Host.Colonist(cell);
			colonist.apparel.Wear((Apparel)ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamed("Apparel_Shirt")));
			colonist.Drawer.renderer.graphics.ResolveAllGraphics();
			return colonist;
		}

		/// <summary>
		/// Sets roofing on the cell before the spawn check, so each spring can be either outdoor or
		/// roofed.
		/// </summary>
		private static void MakeSpring(Map map, IntVec3 cell, TerrainDef terrain, bool roofed)
		{
			map.terrainGrid.SetTerrain(cell, terrain);
			map.roofGrid[cell] = roofed;
			LF_TerrainUtility.SpecificSpawnCheck(map);
		}

		[Fact]
		public void AColonistBathesInAnOutdoorHotSpringWithTheBathingHediffAndGainsJoy()
		{
			Map map = Host.NewGame();
			MakeSpring(map, new IntVec3(10, 0, 10), LFDefOf.LFTerr_HotSpring, false);
			Pawn colonist = ColonistWithShirt(new IntVec3(3, 0, 3));
			Job job = Giver("LF_RestInHotSpring").TryGiveJob(colonist);
			Assert.Equal(new IntVec3(10, 0, 10), job.targetA.Cell);
			Assert.Equal(LFDefOf.LF_HotSpring, job.targetB.Thing.def);
			colonist.jobs.StartJob(job);
			float joy = colonist.needs.joy.CurLevel;
			// After 100 ticks the colonist has reached (10,10) and is bathing. It has the bathing
			// hediff, lies face up, has no apparel graphics and its joy is above the starting
			// level.
			Host.Tick(100);
			Assert.Equal(new IntVec3(10, 0, 10), colonist.Position);
			Assert.True(colonist.health.hediffSet.HasHediff(LFHediffDefOf.Hed_LFBathing));
			Assert.Equal(PawnPosture.LayingOnGroundFaceUp, colonist.jobs.posture);
			Assert.Empty(colonist.Drawer.renderer.graphics.apparelGraphics);
			Assert.True(colonist.needs.joy.CurLevel > joy);
			// The report follows the sky: stargazing when unroofed, aurora-watching once an aurora
			// is active, and relaxing once the cell is roofed.
			Assert.Equal("StargazingAtHotSpring", colonist.jobs.curDriver.GetReport());
			map.gameConditionManager.ActiveConditions.Add(GameConditionDefOf.Aurora);
			Assert.Equal("WatchingAuroraAtHotSpring", colonist.jobs.curDriver.GetReport());
			map.roofGrid[colonist.Position] = true;
			Assert.Equal("RelaxingInHotSpring", colonist.jobs.curDriver.GetReport());
			// When the job ends, the bathing hediff is gone and the single shirt graphic is back.
			Host.TickUntilIdle(colonist);
			Assert.False(colonist.health.hediffSet.HasHediff(LFHediffDefOf.Hed_LFBathing));
			Assert.Single(colonist.Drawer.renderer.graphics.apparelGraphics);
		}

		[Fact]
		public void InRainOnlyARoofedSpringWithAComfortableTemperatureIsChosen()
		{
			Map map = Host.NewGame();
			MakeSpring(map, new IntVec3(10, 0, 10), LFDefOf.LFTerr_HotSpring, false);
			Pawn colonist = Host.Colonist(new IntVec3(3, 0, 3));
			map.weatherManager.RainRate = 1f;
			// In rain an unroofed spring is refused. A roofed one is accepted until its room
			// reaches 30 degrees.
			Assert.Null(Giver("LF_RestInHotSpring").TryGiveJob(colonist));
			MakeSpring(map, new IntVec3(20, 0, 10), LFDefOf.LFTerr_HotSpring, true);
			Assert.Equal(new IntVec3(20, 0, 10), Giver("LF_RestInHotSpring").TryGiveJob(colonist).targetA.Cell);
			map.room.Group.Temperature = 30f;
			Assert.Null(Giver("LF_RestInHotSpring").TryGiveJob(colonist));
		}

		[Fact]
		public void TheColdSpringIsUsedOnlyWithItsSettingInHotWeather()
		{
			Map map = Host.NewGame();
			MakeSpring(map, new IntVec3(10, 0, 10), LFDefOf.LFTerr_Spring, true);
			Pawn colonist = Host.Colonist(new IntVec3(3, 0, 3));
			map.mapTemperature.OutdoorTemp = 35f;
			map.room.Group.Temperature = 35f;
			// At 35 degrees outdoors and in the room, the cold spring is still refused while
			// UseColdSpringForChilling is off.
			Assert.Null(Giver("LF_RefleshInSpring").TryGiveJob(colonist));
			LostForestSettings.UseColdSpringForChilling = true;
			try
			{
				Job job = Giver("LF_RefleshInSpring").TryGiveJob(colonist);
				Assert.Equal(LFDefOf.LF_Spring, job.targetB.Thing.def);
				// Dropping the outdoor heat to 25 refuses a new job, but the job already made
				// still runs.
				map.mapTemperature.OutdoorTemp = 25f;
				Assert.Null(Giver("LF_RefleshInSpring").TryGiveJob(colonist));
				colonist.jobs.StartJob(job);
				Host.Tick(50);
				Assert.True(colonist.health.hediffSet.HasHediff(LFHediffDefOf.Hed_LFBathing));
				Assert.Equal("RefleshingInSpring", colonist.jobs.curDriver.GetReport());
				Host.TickUntilIdle(colonist);
				Assert.False(colonist.health.hediffSet.HasHediff(LFHediffDefOf.Hed_LFBathing));
			}
			finally
			{
				LostForestSettings.UseColdSpringForChilling = false;
			}
		}

		[Fact]
		public void AColonistSentThroughTheDrillsOptionWorksItUntilItOpensASpring()
		{
			Map map = Host.NewGame();
			ThingWithComps drill = (ThingWithComps)Host.Spawn(LFDefOf.LF_WaterVeinDrill, new IntVec3(10, 0, 10), Faction.OfPlayer);
			Pawn colonist = Host.Colonist(new IntVec3(3, 0, 3));
			Pawn other = Host.Colonist(new IntVec3(14, 0, 14));
			// The other colonist takes the drill through its only menu option, which reserves it.
			drill.GetFloatMenuOptions(other).Single().action();
			FloatMenuOption refused = drill.GetFloatMenuOptions(colonist).Single();
			Assert.True(refused.Disabled);
			// colonist's option stays disabled, with a "(Reserved)" label, until other's job is
			// ended.
			Assert.Equal("txt_LFDrillWaterVein (Reserved)", refused.Label);
			other.jobs.EndCurrentJob(JobCondition.InterruptForced);
			drill.GetFloatMenuOptions(colonist).Single().action();
			Assert.Equal(LFJobDefOf.LFJob_WaterVeinDrill, colonist.CurJobDef);
			// The work, including the walk, takes between 1000 and 1020 ticks. It then destroys
			// the drill and leaves hot spring terrain with one spring object on that cell.
			int ticks = Host.TickUntilIdle(colonist, 2000);
			Assert.InRange(ticks, 1000, 1020);
			Assert.True(drill.Destroyed);
			Assert.Equal(LFDefOf.LFTerr_HotSpring, map.terrainGrid.TerrainAt(drill.Position));
			Assert.Equal(LFDefOf.LF_HotSpring, drill.Position.GetThingList(map).Single().def);
			// Mining XP of 0.065 per tick over 1000 ticks comes to 65.
			Assert.Equal(0.065f * 1000, colonist.skills.xp[SkillDefOf.Mining], 1);
			Assert.Contains(EffecterDefOf.Drill, ToilEffects.Effecters);
		}
	}
}
