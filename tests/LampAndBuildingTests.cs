/*
 * Exercises the mod's lamps, temperature buildings, party stopper, lantern fuel search and hot
 * spring bathing, each on a fresh game. Each test spawns buildings or pawns through Host and
 * advances time with Host.Tick. It then checks the recorded draw calls, the motes on the map
 * counted by def-name prefix, inspect strings, gizmos, memories and messages. Draw calls pile up
 * in UnityEngine.Graphics.Drawn until the list is cleared. Several tests clear it between Draw
 * calls so that only the latest pass is compared; Host.NewGame clears it for each test.
 */
using System.Collections.Generic;
using System.Linq;
using LostForest.Data;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.AI;
using Verse.AI.Group;
using Xunit;

namespace LostForest.Tests
{
	public class LampAndBuildingTests : HostTest
	{
		/// <summary>
		/// Returns the material name of every recorded draw call, in call order, so a test can
		/// assert both which textures were drawn and their sequence.
		/// </summary>
		private static List<string> DrawnMaterials() => UnityEngine.Graphics.Drawn.Select(d => d.material.name).ToList();

		/// <summary>
		/// Counts the things on the map whose def name begins with the prefix; a shorter prefix
		/// such as Mote_LFDaliusLampFlare covers both flare variants at once.
		/// </summary>
		private static int MotesOf(Map map, string prefix) => map.listerThings.AllThings.Count(t => t.def.defName.StartsWith(prefix));

		[Fact]
		public void ThePoweredSunLampThrowsFlaresAndDrawsItsSunAndCorona()
		{
			Map map = Host.NewGame();
			ThingWithComps lamp = (ThingWithComps)Host.Spawn(LFDefOf.LF_DaliusSunLamp, new IntVec3(10, 0, 10), Faction.OfPlayer);
			// After 250 ticks only the B flare exists, and by 500 ticks an A flare exists too, so
			// the two variants appear at different points of the lamp's cycle.
			Host.Tick(250);
			Assert.Equal(1, MotesOf(map, "Mote_LFDaliusLampFlareB"));
			Host.Tick(250);
			Assert.Equal(1, MotesOf(map, "Mote_LFDaliusLampFlareA"));
			// While powered, the lamp draws an overlay frame from the Overlay_DaliusSunLamp folder
			// and the glow corona.
			lamp.Draw();
			Assert.Contains(DrawnMaterials(), n => n.StartsWith("Things/Special/Overlay_DaliusSunLamp/"));
			Assert.Contains("Things/Special/Mote_DaliusSunLamp/GlowCorona", DrawnMaterials());
			// With power off, the cleared list must hold only the base building texture: no
			// overlay and no corona.
			lamp.GetComp<CompPowerTrader>().PowerOn = false;
			UnityEngine.Graphics.Drawn.Clear();
			lamp.Draw();
			Assert.Equal(new[] { "Things/Building/LF_DaliusSunLamp" }, DrawnMaterials());
			// After a thousand unpowered ticks no flare mote of either variant remains, so the
			// earlier flares have expired and no new ones were thrown.
			Host.Tick(1000);
			Assert.Equal(0, MotesOf(map, "Mote_LFDaliusLampFlare"));
		}

		[Fact]
		public void TheStellaBobsGlowsThrowsSeasonalParticlesByToggleAndShowsTheSeason()
		{
			Map map = Host.NewGame();
			ThingWithComps stella = (ThingWithComps)Host.Spawn(LFDefOf.LF_AtzldoirStella, new IntVec3(10, 0, 10), Faction.OfPlayer);
			// The fresh game starts in Aprimay, in spring, with the seasonal effect toggle off.
			Assert.Equal("Quadrum_Aprimay, Season_Spring\ntxt_LFSeasonalEffect: OFF", stella.GetInspectString());
			Host.Tick(250);
			// After one 250-tick interval there are three A glows and three glows of the B, C or D
			// kinds, and no spring particles while the toggle is off.
			Assert.Equal(3, MotesOf(map, "Mote_LFStellaLampGlowA"));
			Assert.Equal(3, map.listerThings.AllThings.Count(t => new[] { "Mote_LFStellaLampGlowB", "Mote_LFStellaLampGlowC", "Mote_LFStellaLampGlowD" }.Contains(t.def.defName)));
			Assert.Equal(0, MotesOf(map, "Mote_LFStellaLampSpr"));
			// The toggle is the Command_Action labelled ?; turning it on makes the next interval
			// throw three seasonal spring particles.
			stella.GetGizmos().OfType<Command_Action>().Single(g => g.defaultLabel == "?").action();
			Host.Tick(250);
			Assert.Equal(3, MotesOf(map, "Mote_LFStellaLampSpr"));
			stella.Draw();
			UnityEngine.Graphics.DrawCall star = UnityEngine.Graphics.Drawn.Single(d => d.material.name.StartsWith("Things/Special/AtzldoirStella/"));
			// The star's height comes from WaveTable: 500 ticks have passed, 500 / 8 = 62 and 62 %
			// 64 = 62, so its z is the stella's draw z plus WaveTable[62], to four decimals.
			Assert.Equal(stella.DrawPos.z + CompEffecterAtzldoirStella.WaveTable[500 / 8 % 64], star.matrix.position.z, 4);
			// Expects three Overlay_AtzldoirStella draws in this pass.
			Assert.Equal(4, UnityEngine.Graphics.Drawn.Count(d => d.material.name.Contains("Overlay_AtzldoirStella")) + 1);
			// Switched off, a single Draw makes exactly two calls.
			stella.GetComp<CompFlickable>().SwitchIsOn = false;
			UnityEngine.Graphics.Drawn.Clear();
			stella.Draw();
			Assert.Equal(2, UnityEngine.Graphics.Drawn.Count);
		}

		[Fact]
		public void TheJackOLightDrawsItsAnimatedFireOnlyWithFuelAndTheGhostsDraw()
		{
			Host.NewGame();
			ThingWithComps jack = (ThingWithComps)Host.Spawn(DefDatabase<ThingDef>.GetNamed("LF_JackOLight"), new IntVec3(10, 0, 10), Faction.OfPlayer);
			jack.Draw();
			// Without fuel the lantern draws nothing at all.
			Assert.Empty(UnityEngine.Graphics.Drawn);
			// With fuel the first frame is Jack_o_Lantern_a; 30 ticks later the last frame drawn
			// is Jack_o_Lantern_b, so the fire animates over time.
			jack.GetComp<CompRefuelable>().Refuel(5f);
			jack.Draw();
			Assert.Equal("Things/Special/Jack_o_Lantern/Jack_o_Lantern_a", DrawnMaterials().Single());
			Host.Tick(30);
			jack.Draw();
			Assert.Equal("Things/Special/Jack_o_Lantern/Jack_o_Lantern_b", DrawnMaterials().Last());

			Color ghost = new Color(0.5f, 1f, 0.5f, 0.4f);
			// For each of the three defs, the one comp properties entry that is not the plain,
			// power or refuelable kind must draw its placement ghost as a single call that carries
			// the ghost colour's 0.4 alpha.
			foreach (ThingDef def in new[] { jack.def, LFDefOf.LF_DaliusSunLamp, LFDefOf.LF_AtzldoirStella })
			{
				UnityEngine.Graphics.Drawn.Clear();
				def.comps.Single(c => c.GetType().Name != "CompProperties" && c.GetType().Name != "CompProperties_Power" && c.GetType().Name != "CompProperties_Refuelable").DrawGhost(new IntVec3(3, 0, 3), Rot4.North, def, ghost, AltitudeLayer.Blueprint);
				Assert.Equal(ghost.a, UnityEngine.Graphics.Drawn.Single().material.color.a);
			}
		}

		[Fact]
		public void TheHeaterAndCoolerMoveTheRoomTowardTheTargetTheirCommandsSetAndAnimateOnlyWhileWorking()
		{
			// Uses a 20-cell map with every cell roofed, so the whole map acts as one enclosed
			// room whose temperature the buildings change.
			Map map = Host.NewGame(20);
			foreach (IntVec3 c in map.AllCells)
			{
				map.roofGrid[c] = true;
			}
			Building_NonPowerTempControl heater = (Building_NonPowerTempControl)Host.Spawn(LFDefOf.LF_EltguelmHeater, new IntVec3(5, 0, 5), Faction.OfPlayer);
			map.room.Group.Temperature = 0f;
			// From 0 degrees, 250 ticks of heating leave the room at 50/400 = 0.125 degrees, and
			// the heater reports that it is running at high power.
			Host.Tick(250);
			Assert.Equal(50f / 400f, map.room.Group.Temperature, 3);
			Assert.True(heater.compNonPowerTempControl.operatingAtHighPower);
			// Two draws 8 ticks apart show overlay frame b and then frame a, so the heater
			// animates while it works.
			heater.Draw();
			Host.Tick(8);
			heater.Draw();
			Assert.Equal(new[] { "Overlay_EltguelmHeater_b", "Overlay_EltguelmHeater_a" }, DrawnMaterials().Select(n => n.Split('/').Last()));
			// The first gizmo lowers the target temperature and the last one raises it; forty
			// raises put the target at 50, as the inspect string shows.
			Command_Action lower = (Command_Action)heater.GetGizmos().First();
			Command_Action raise = (Command_Action)heater.GetGizmos().Last();
			for (int i = 0; i < 40; i++)
			{
				raise.action();
			}
			Assert.Equal("txt_LFTargetTemperature(50)", heater.GetInspectString());
			map.room.Group.Temperature = 45f;
			// Ticking 242 brings the total to 250 + 8 + 242 = 500, the next 250-tick point. There
			// a room 5 degrees under the target rises by only 37.5/400, about 0.094.
			Host.Tick(242);
			Assert.Equal(45f + 37.5f / 400f, map.room.Group.Temperature, 3);
			// After thirty lowers, high-power operation stops and both later draws show frame a,
			// so the animation halts while the heater is not working.
			for (int i = 0; i < 30; i++)
			{
				lower.action();
			}
			Host.Tick(250);
			Assert.False(heater.compNonPowerTempControl.operatingAtHighPower);
			UnityEngine.Graphics.Drawn.Clear();
			heater.Draw();
			Host.Tick(8);
			heater.Draw();
			Assert.Equal(new[] { "Overlay_EltguelmHeater_a", "Overlay_EltguelmHeater_a" }, DrawnMaterials().Select(n => n.Split('/').Last()));

			// The heater is destroyed first so that only the cooler changes the room; from 30
			// degrees the cooler removes 50/400 = 0.125 degrees over 250 ticks at high power.
			heater.Destroy();
			Building_NonPowerTempControl cooler = (Building_NonPowerTempControl)Host.Spawn(LFDefOf.LF_EntropyReductionCooler, new IntVec3(5, 0, 5), Faction.OfPlayer);
			map.room.Group.Temperature = 30f;
			Host.Tick(250);
			Assert.Equal(30f - 50f / 400f, map.room.Group.Temperature, 3);
			Assert.True(cooler.compNonPowerTempControl.operatingAtHighPower);
		}

		[Fact]
		public void ThePartyStopEndsARunningPartyWithMemoriesAndAMessage()
		{
			Map map = Host.NewGame();
			ThingWithComps executor = (ThingWithComps)Host.Spawn(DefDatabase<ThingDef>.GetNamed("LF_PartyExecutor"), new IntVec3(3, 0, 3), Faction.OfPlayer);
			// With no party running, the executor offers no gizmos.
			Assert.Empty(executor.GetGizmos());
			Pawn organizer = Host.Colonist(new IntVec3(5, 0, 5));
			Pawn guest = Host.Colonist(new IntVec3(6, 0, 5));
			// Starting a party lord with both colonists and ticking once makes the executor offer
			// a single stop command.
			LordMaker.MakeNewLord(Faction.OfPlayer, new LordJob_Joinable_Party(new IntVec3(5, 0, 6), organizer), map, new[] { organizer, guest });
			Host.Tick(1);
			Command_Action stop = executor.GetGizmos().OfType<Command_Action>().Single();
			Assert.Equal("txt_StopPartyImmediately", stop.defaultLabel);
			// Stopping removes the gizmo at once, while the lord itself ends on the next tick.
			stop.action();
			Assert.Empty(executor.GetGizmos());
			Host.Tick(1);
			Assert.Empty(map.lordManager.lords);
			// The organizer's memory is forced to stage 1 and the guest's to stage 0. A called-off
			// message is shown, and the static StopNow flag is back to false.
			Assert.Equal(1, organizer.needs.mood.thoughts.memories.Memories.Single().forcedStage);
			Assert.Equal(0, guest.needs.mood.thoughts.memories.Memories.Single().forcedStage);
			Assert.Equal("MessagePartyCalledOff", Messages.Recorded.Single().text);
			Assert.False(CompLFPartyExecutor.StopNow);
		}

		[Fact]
		public void TheFirstAllowedFuelWithAnItemWinsAndTheRefuelCountFillsTheLantern()
		{
			Map map = Host.NewGame();
			ThingDef wood = DefDatabase<ThingDef>.GetNamed("WoodLog");
			ThingDef chemfuel = DefDatabase<ThingDef>.GetNamed("Chemfuel");
			LightSourceApparel lantern = (LightSourceApparel)ThingMaker.MakeThing(LFDefOf.LF_Apparel_HalloweenLantern);
			// Wood gives 20 fuel per item and chemfuel gives 35, against a cap of 100; both are
			// allowed, with wood first in the filter.
			lantern.data = new LanternData { fuelCap = 100f, fuels = new Dictionary<ThingDef, float> { { wood, 20f }, { chemfuel, 35f } } };
			lantern.filter.Add(new ThingFilterForLantern { thingDef = "WoodLog", Allowed = true });
			lantern.filter.Add(new ThingFilterForLantern { thingDef = "Chemfuel", Allowed = true });
			// A level of 35 out of 100 leaves 65 fuel missing, and the refuel counts below are
			// based on that.
			lantern.curFuel = 35f;
			Pawn colonist = Host.Colonist(new IntVec3(5, 0, 5));
			Thing far = Host.Spawn(wood, new IntVec3(25, 0, 25));
			Thing near = Host.Spawn(chemfuel, new IntVec3(6, 0, 5));
			// The far wood beats the near chemfuel because wood is the first allowed filter entry
			// that has a usable item; distance does not decide.
			Assert.Same(far, AI.FindBestFuelForLantern(colonist, lantern));
			// Forbidding the wood, or disallowing wood in the filter, makes the chemfuel the pick.
			far.SetForbidden(true);
			Assert.Same(near, AI.FindBestFuelForLantern(colonist, lantern));
			far.SetForbidden(false);
			lantern.filter[0].Allowed = false;
			Assert.Same(near, AI.FindBestFuelForLantern(colonist, lantern));
			near.stackCount = 3;
			far.stackCount = 3;
			// 65 / 20 = 3.25 gives 3 wood by default and 4 when the third argument is false; 65 /
			// 35 ≈ 1.86 gives 2 chemfuel.
			Assert.Equal(3, AI.EstimateRefuelCountOf(lantern, far));
			Assert.Equal(4, AI.EstimateRefuelCountOf(lantern, far, false));
			Assert.Equal(2, AI.EstimateRefuelCountOf(lantern, near));
			// Meat has no entry in the fuels table, so the estimate falls back to 1 and logs an
			// error about the efficiency.
			Assert.Equal(1, AI.EstimateRefuelCountOf(lantern, ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamed("Meat"))));
			Assert.Contains("fuel's efficiency must be bigger than 0f.", Log.Errors);
		}

		[Fact]
		public void ABatherIsDrawnAtTheSpringWithoutBodyInASpringOrWhenTheSettingHidesIt()
		{
			Map map = Host.NewGame();
			map.terrainGrid.SetTerrain(new IntVec3(10, 0, 10), LFDefOf.LFTerr_HotSpring);
			map.terrainGrid.SetTerrain(new IntVec3(20, 0, 10), LFDefOf.LFTerr_Spring);
			// After the terrain is set, this check leaves exactly one thing on the spring cell,
			// and the refresh job below targets that thing.
			LF_TerrainUtility.SpecificSpawnCheck(map);
			Pawn colonist = Host.Colonist(new IntVec3(9, 0, 10));
			// The joy giver's job takes the colonist into the hot spring. After 10 ticks its draw
			// makes two calls, and the first is placed on the spring cell at altitude layer 15,
			// raised by 0.0078.
			colonist.jobs.StartJob(DefDatabase<JoyGiverDef>.GetNamed("LF_RestInHotSpring").Worker.TryGiveJob(colonist));
			Host.Tick(10);
			colonist.Draw();
			Vector3 expected = new IntVec3(10, 0, 10).ToVector3ShiftedWithAltitude((AltitudeLayer)15);
			expected.y += 0.0078f;
			Assert.Equal(2, UnityEngine.Graphics.Drawn.Count);
			Assert.Equal(expected, UnityEngine.Graphics.Drawn[0].matrix.position);
			// Turning HotSpringJoyRenderBody off leaves a single draw call; the setting is
			// restored right afterwards so later tests see the default.
			LostForestSettings.HotSpringJoyRenderBody = false;
			UnityEngine.Graphics.Drawn.Clear();
			colonist.Draw();
			LostForestSettings.HotSpringJoyRenderBody = true;
			Assert.Single(UnityEngine.Graphics.Drawn);

			// While the colonist refreshes in the plain spring, only one call is drawn even with
			// the body setting on.
			colonist.jobs.StartJob(new Job(LFJobDefOf.LFJob_RefleshInSpring, new IntVec3(20, 0, 10), new IntVec3(20, 0, 10).GetThingList(map).Single()));
			Host.Tick(20);
			UnityEngine.Graphics.Drawn.Clear();
			colonist.Draw();
			Assert.Single(UnityEngine.Graphics.Drawn);
			// Once the job ends, the colonist again draws two calls, the first at its normal
			// DrawPos.
			colonist.jobs.EndCurrentJob(JobCondition.InterruptForced);
			UnityEngine.Graphics.Drawn.Clear();
			colonist.Draw();
			Assert.Equal(2, UnityEngine.Graphics.Drawn.Count);
			Assert.Equal(colonist.DrawPos, UnityEngine.Graphics.Drawn[0].matrix.position);
		}
	}
}
