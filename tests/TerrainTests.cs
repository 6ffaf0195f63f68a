/*
 * Tests place workers, timed land and rock adaptation, and spring edge scoring. PlaceOn sets the
 * terrain at (15,15) and asks GenConstruct.CanPlaceBlueprintAt, facing north, whether the
 * blueprint fits there. A direct call to Place also returns the refusal reason. The spring test
 * sets terrain, runs SpecificSpawnCheck once, then reads the spawned objects and the edge scores.
 */
using System.Linq;
using RimWorld;
using Verse;
using Xunit;

namespace LostForest.Tests
{
	public class TerrainTests : HostTest
	{
		private static TerrainDef T(string name) => DefDatabase<TerrainDef>.GetNamed(name);

		private static AcceptanceReport Place(string defName, IntVec3 cell) => GenConstruct.CanPlaceBlueprintAt(DefDatabase<ThingDef>.GetNamed(defName), cell, Rot4.North, Find.CurrentMap);

		/// <summary>
		/// Always uses (15,15), so anything left on that cell, such as the wall spawned later,
		/// affects every later call.
		/// </summary>
		private static bool PlaceOn(string defName, string terrain)
		{
			IntVec3 cell = new IntVec3(15, 0, 15);
			Find.CurrentMap.terrainGrid.SetTerrain(cell, T(terrain));
			return Place(defName, cell).Accepted;
		}

		[Fact]
		public void TheLandPlaceWorkersAcceptAndRefuseCellsByTerrainFertilityAndAffordances()
		{
			Map map = Host.NewGame();
			// Each adaptation is refused on the terrain it would create. Soil is also refused on
			// marshy terrain, and gravel on mud.
			Assert.True(PlaceOn("LF_LandAdaptationGravel", "Soil"));
			Assert.False(PlaceOn("LF_LandAdaptationGravel", "Gravel"));
			Assert.False(PlaceOn("LF_LandAdaptationGravel", "Mud"));
			Assert.True(PlaceOn("LF_LandAdaptationMud", "Soil"));
			Assert.False(PlaceOn("LF_LandAdaptationMud", "Mud"));
			Assert.True(PlaceOn("LF_LandAdaptationSand", "Soil"));
			Assert.False(PlaceOn("LF_LandAdaptationSand", "Sand"));
			Assert.True(PlaceOn("LF_LandAdaptationSoil", "Gravel"));
			Assert.False(PlaceOn("LF_LandAdaptationSoil", "Soil"));
			Assert.False(PlaceOn("LF_LandAdaptationSoil", "MarshyTerrain"));
			Assert.True(PlaceOn("LF_LandAdaptationRichSoil", "Soil"));
			Assert.False(PlaceOn("LF_LandAdaptationRichSoil", "SoilRich"));
			map.terrainGrid.SetTerrain(new IntVec3(15, 0, 15), TerrainDefOf.Gravel);
			// On gravel, the rich-soil refusal reason is this key.
			Assert.Equal("NeedHeavyAnd1OverFertility", Place("LF_LandAdaptationRichSoil", new IntVec3(15, 0, 15)).Reason);
			// Landfill takes marsh and shallow water but not soil. Deep landfill takes deep and
			// ocean-deep water but not shallow water.
			Assert.True(PlaceOn("LF_Landfill", "MarshyTerrain"));
			Assert.True(PlaceOn("LF_Landfill", "WaterShallow"));
			Assert.False(PlaceOn("LF_Landfill", "Soil"));
			Assert.True(PlaceOn("LF_LandfillDeep", "WaterDeep"));
			Assert.True(PlaceOn("LF_LandfillDeep", "WaterOceanDeep"));
			Assert.False(PlaceOn("LF_LandfillDeep", "WaterShallow"));
			Assert.True(PlaceOn("LF_DaliusSunLamp", "Soil"));
			// A wall on the cell makes the lamp and the landfill refused even on terrain they
			// otherwise accept.
			Host.Spawn(DefDatabase<ThingDef>.GetNamed("Wall"), new IntVec3(15, 0, 15));
			Assert.False(PlaceOn("LF_DaliusSunLamp", "Soil"));
			Assert.False(PlaceOn("LF_Landfill", "MarshyTerrain"));
		}

		[Fact]
		public void TheWetSoilPlaceWorkersNeedTheirFertilityAndWaterNearby()
		{
			Map map = Host.NewGame();
			// Wet soil needs water nearby. It is refused with no water, accepted with shallow
			// water at offset (4,4), and refused on rich soil.
			Assert.False(PlaceOn("LF_WetSoil", "Soil"));
			map.terrainGrid.SetTerrain(new IntVec3(19, 0, 19), T("WaterShallow"));
			Assert.True(PlaceOn("LF_WetSoil", "Soil"));
			Assert.False(PlaceOn("LF_WetSoil", "SoilRich"));
			// Moving shallow water also counts. Wet rich soil needs rich soil and is refused on
			// plain soil or wet arable land.
			map.terrainGrid.SetTerrain(new IntVec3(19, 0, 19), T("WaterMovingShallow"));
			Assert.True(PlaceOn("LF_WetRichSoil", "SoilRich"));
			Assert.False(PlaceOn("LF_WetRichSoil", "LFTerr_WetArableLand"));
			Assert.False(PlaceOn("LF_WetRichSoil", "Soil"));
			// Water at offset (5,5) no longer counts, so both are refused.
			map.terrainGrid.SetTerrain(new IntVec3(19, 0, 19), T("Soil"));
			map.terrainGrid.SetTerrain(new IntVec3(20, 0, 20), T("WaterShallow"));
			Assert.False(PlaceOn("LF_WetSoil", "Soil"));
			Assert.False(PlaceOn("LF_WetRichSoil", "SoilRich"));
		}

		[Fact]
		public void LandAndRockAdaptationChangeTheCellAfterTheirTicksAndRemoveTheMarker()
		{
			Map map = Host.NewGame();
			Thing land = Host.Spawn(DefDatabase<ThingDef>.GetNamed("LF_LandAdaptationGravel"), new IntVec3(5, 0, 5));
			Thing rock = Host.Spawn(DefDatabase<ThingDef>.GetNamed("LF_RockAdaptationLimestone"), new IntVec3(8, 0, 5));
			// Neither marker has finished after 2500 ticks, and both finish within 250 more.
			// Gravel terrain replaces the land marker, and a limestone thing replaces the rock
			// marker.
			Host.Tick(2500);
			Assert.False(land.Destroyed || rock.Destroyed);
			Host.Tick(250);
			Assert.True(land.Destroyed && rock.Destroyed);
			Assert.Equal(TerrainDefOf.Gravel, map.terrainGrid.TerrainAt(new IntVec3(5, 0, 5)));
			Assert.Equal(LFDefOf.Limestone, new IntVec3(8, 0, 5).GetThingList(map).Single().def);
		}

		[Fact]
		public void SpecificSpawnCheckGivesEverySpringCellItsObjectAndScoresTheEdges()
		{
			Map map = Host.NewGame();
			map.terrainGrid.SetTerrain(new IntVec3(10, 0, 10), LFDefOf.LFTerr_HotSpring);
			map.terrainGrid.SetTerrain(new IntVec3(11, 0, 10), LFDefOf.LFTerr_HotSpring);
			map.terrainGrid.SetTerrain(new IntVec3(5, 0, 5), LFDefOf.LFTerr_Spring);
			LF_TerrainUtility.SpecificSpawnCheck(map);
			// Each of the two hot spring cells and the one cold spring cell gets exactly one
			// object.
			Assert.Equal(2, map.listerThings.ThingsOfDef(LFDefOf.LF_HotSpring).Count);
			Assert.Equal(new IntVec3(5, 0, 5), map.listerThings.ThingsOfDef(LFDefOf.LF_Spring).Single().Position);
			// Scores are sums of powers of two. The cell south of (10,10) scores 2+4 in the stored
			// edge data, the cell east of (11,10) scores 8, and the cell north of (10,10) scores
			// 64+128. A spring cell itself and the cell north of the cold spring both score 0.
			Assert.Equal(2u + 4u, LF_SpringWater.edgeData.Single(d => d.intVec3 == new IntVec3(10, 0, 9)).Score);
			Assert.Equal(8u, LF_TerrainUtility.GetWaterEdgeScoreAt(new IntVec3(12, 0, 10), map));
			Assert.Equal(64u + 128u, LF_TerrainUtility.GetWaterEdgeScoreAt(new IntVec3(10, 0, 11), map));
			Assert.Equal(0u, LF_TerrainUtility.GetWaterEdgeScoreAt(new IntVec3(10, 0, 10), map));
			Assert.Equal(0u, LF_TerrainUtility.GetWaterEdgeScoreAt(new IntVec3(5, 0, 6), map));
		}
	}
}
