/*
 * Holds world-wide state for the mod: per-race join limits, dragon spawn and quest-stage counters,
 * and an update-notice flag. Only the counters, the last queue tick and the limits are saved
 * through ExposeData. Every 1024 ticks, at offset 512, the tick shows the update notice while it
 * is pending and rolls the mean-time-between quest checks. Static helpers find this component
 * through Find.World and count matching pawns among world pawns and on every map. They use those
 * counts to decide whether a unique pawn may spawn, whether a race has reached its join limit, and
 * which pawn kinds a quest may still offer. AchieveUpdate clears an achievement bit once its check
 * fails, and the setter never lets it come back.
 */
using LostForest.Data;
using RimWorld;
using RimWorld.Planet;
using System;
using System.Collections.Generic;
using System.Linq;
using Verse;

namespace LostForest
{
	public class LF_WorldManager : WorldComponent
	{
		public static bool UniqueSpawnPermission = false;

		/// <summary>
		/// Mean days between rolls; DoMTBEventsTicksMidLong turns this into a per-check chance of
		/// 1024 / (10 * 60000), about 0.0017.
		/// </summary>
		public const float QuestMTBDays_FindOutSurvivor = 10f;

		public const float QuestMTBDays_GaitOfAncientOne = 20f;

		/// <summary>
		/// Used by the third branch, which queues the quest on a servant dragon instead of firing
		/// it: 1024 / 900000 gives about 0.00114 per check.
		/// </summary>
		public const float QuestMTBDays_GaitOfAncientOneQue = 15f;

		/// <summary>
		/// Not saved: FinalizeInit copies it from the settings on each load, and either dialog
		/// option clears it.
		/// </summary>
		private bool UpdateNoticeIsYet = true;

		/// <summary>
		/// Not saved, so it starts true on each load; it can only move from true to false through
		/// the AchieveState setter.
		/// </summary>
		private bool Achieve_JoinLimit = true;

		/// <summary>
		/// Used as a bit field; UniqueSpawnForbidden and the quest table both treat bit value 4 as
		/// the dragon having died.
		/// </summary>
		public int DragoniaSpawnState = 0;

		/// <summary>
		/// Stage 0 makes UniqueSpawnForbidden refuse dragon spawns; stages below 200 let the dragon
		/// enter the quest table.
		/// </summary>
		public int QuestStage_GaitOfAncientOne = 0;

		/// <summary>
		/// With the default -1, the first queue can only happen once the game passes tick 899999.
		/// </summary>
		public int LastTick_QuestQueued_GaitOfAncientOne = -1;

		public const int TicksMidLong = 1024;

		/// <summary>
		/// Built from the mod settings when the component is constructed, with the servant dragon
		/// limit fixed at 3. FinalizeInit rebuilds it if loading leaves it null.
		/// </summary>
		public Dictionary<ThingDef, int> JoinLimit = new Dictionary<ThingDef, int>()
		{
			{ LFDefOf.LF_Foxia, LostForestSettings.JoinLimit_Foxia },	// 1
			{ LFDefOf.LF_Lefca, LostForestSettings.JoinLimit_Lefca },	// 2
			{ LFDefOf.LF_Wolvern, LostForestSettings.JoinLimit_Wolvern },	// 2
			{ LFDefOf.LF_Glacia, LostForestSettings.JoinLimit_Glacia },	// 2
			{ LFDefOf.LF_Flammelia, LostForestSettings.JoinLimit_Flammelia },	// 1
			{ LFDefOf.LF_PetiteServantDragon, 3 }
		};

		/// <summary>
		/// Bit 0 mirrors Achieve_JoinLimit; every other bit reads as zero.
		/// </summary>
		public int AchieveState
		{
			get
			{
				int t = 0;
				if (Achieve_JoinLimit)
				{
					t |= 1;
				}
				return t;
			}

			protected set
			{
				// AND-assign: a value with bit 0 clear turns the flag off for good, while a value
				// with bit 0 set leaves it unchanged.
				Achieve_JoinLimit &= ((value & 1) == 1);
			}
		}

		public LF_WorldManager(World world) : base(world)
		{
		}

		public override void FinalizeInit()
		{
			base.FinalizeInit();
			// After the loop the label equals the last def's MODver, and any difference along the
			// way re-enables the notice.
			foreach (LFUpdateInfo one in DefDatabase<LFUpdateInfo>.AllDefs)
			{
				if (one.MODver != LostForestSettings.VersionLabel)
				{
					LostForestSettings.VersionLabel = one.MODver;
					LostForestSettings.UpdateNoticeIsEnabled = true;
				}
			}
			// Must follow the loop so that a newly detected version shows the notice in this same
			// session.
			UpdateNoticeIsYet = LostForestSettings.UpdateNoticeIsEnabled;
			if (this.JoinLimit == null)
			{
				Log.Message("LF_JoinLimit on this world initialized.");
				this.JoinLimit = new Dictionary<ThingDef, int>()
				{
					{ LFDefOf.LF_Foxia, LostForestSettings.JoinLimit_Foxia },	// 1
					{ LFDefOf.LF_Lefca, LostForestSettings.JoinLimit_Lefca },	// 2
					{ LFDefOf.LF_Wolvern, LostForestSettings.JoinLimit_Wolvern },	// 2
					{ LFDefOf.LF_Glacia, LostForestSettings.JoinLimit_Glacia },	// 2
					{ LFDefOf.LF_Flammelia, LostForestSettings.JoinLimit_Flammelia },	// 1
					{ LFDefOf.LF_PetiteServantDragon, 3 }
				};
			}
		}

		public override void ExposeData()
		{
			base.ExposeData();
			// The keys are fixed strings: if one is renamed, old saves load that field at its
			// default.
			Scribe_Values.Look(ref this.LastTick_QuestQueued_GaitOfAncientOne, "LFWorldData_LastTick_QuestQueued_GaitOfAncientOne", -1, true);
			Scribe_Values.Look(ref this.DragoniaSpawnState, "LFWorldData_DragoniaSpawnState", 0, true);
			Scribe_Collections.Look(ref this.JoinLimit, "LFWorldData_JoinLimitLocal");
			Scribe_Values.Look(ref this.QuestStage_GaitOfAncientOne, "QuestStage_GaitAncientOne", 0, true);
		}

		public override void WorldComponentTick()
		{
			// Bitmask test that is true once per 1024 ticks, at 512, 1536, 2560 and so on, offset
			// from the map component's multiples of 1024.
			if ((Find.TickManager.TicksGame & 1023) == 512)
			{
				if (UpdateNoticeIsYet)
				{
					// Runs again every cycle until one of the dialog options clears the flag.
					DoUpdateNotice();
				}
				DoMTBEventsTicksMidLong();
			}
		}


		public void DoUpdateNotice()
		{
			DiaNode node1 = null;
			// One page: the version header, then every update info's Desc joined with no
			// separator, then the translated text.
			string string1 = "Hello RimWorlder! \n\nLostForest updated to " + LostForestSettings.VersionLabel + ".\n\n";
			foreach (LFUpdateInfo one in DefDatabase<LFUpdateInfo>.AllDefs)
			{
				string1 += one.Desc;
			}
			string1 += "\n\n=========================================\n\n";
			node1 = new DiaNode(string1 + "txt_LFUpdateDesc".Translate());
			DiaOption opt1 = new DiaOption("OK".Translate());
			opt1.resolveTree = true;
			node1.options.Add(opt1);
			// OK hides the notice for this session only; the setting stays enabled, so it shows
			// again on the next load.
			opt1.action = delegate ()
			{
				UpdateNoticeIsYet = false;
			};
			DiaOption opt2 = new DiaOption("txt_DoNotShowUntilNextUpdate".Translate());
			opt2.resolveTree = true;
			// Also turns the setting off, so the notice stays hidden until FinalizeInit sees a
			// different MODver.
			opt2.action = delegate ()
			{
				UpdateNoticeIsYet = false;
				LostForestSettings.UpdateNoticeIsEnabled = false;
			};
			node1.options.Add(opt2);
			Find.WindowStack.Add(new Dialog_LFUpdateNote(node1, false, false, "LostForest Update Note"));
		}

		public void TestTree()
		{
			DiaNode node1 = null;
			string string1 = "「―――？ \n\n\u3000どうなさいました？」\n\n\n\n\n\n\n\n\n\n\n\n\n\n\n\n\n\n\n\n=========================================\n\n";
			node1 = new DiaNode(string1 + "txt_LFUpdate".Translate());
			DiaOption opt1 = new DiaOption("[もふもふする]");
			opt1.resolveTree = true;
			node1.options.Add(opt1);
			DiaOption opt2 = new DiaOption("[もふもふしない]".Translate());
			opt2.resolveTree = true;
			node1.options.Add(opt2);
			Find.WindowStack.Add(new Dialog_LFTest(node1, false, false, "イベント「もふもふする？」"));
		}

		/// <summary>
		/// Each else-if draws a fresh random value, so at most one branch runs per call, and later
		/// branches only get a chance when the earlier rolls fail.
		/// </summary>
		public void DoMTBEventsTicksMidLong()
		{
			// Quest_LFFindOutSurvivor
			if (UnityEngine.Random.value < TicksMidLong / (QuestMTBDays_FindOutSurvivor * 60000f))
			{
				IncidentDef def = LFIncidentDefOf.Quest_LFFindOutSurvivor;
				IncidentParms parms = new IncidentParms();
				parms.target = Find.World;
				// Threat points are computed only when the incident's category asks for them.
				if (def.category.needsParmsPoints)
				{
					parms.points = StorytellerUtility.DefaultThreatPointsNow(parms.target);
				}
				// Short-circuit: the incident runs only if CanFireNow passes, and the story state
				// is notified only when TryExecute succeeds.
				if (def.Worker.CanFireNow(parms, false) && def.Worker.TryExecute(parms))
				{
					// The comp exists only so that a FiringIncident can be built for the
					// notification.
					StorytellerComp comp = new StorytellerComp_SingleMTB();
					parms.target.StoryState.Notify_IncidentFired(new FiringIncident(def, comp, parms));
				}
			}
			// Quest_LFGaitOfAncientOne
			else if (UnityEngine.Random.value < TicksMidLong / (QuestMTBDays_GaitOfAncientOne * 60000f))
			{
				IncidentDef def = LFIncidentDefOf.Quest_LFGaitOfAncientOne;
				IncidentParms parms = new IncidentParms();
				parms.target = Find.World;
				if (def.category.needsParmsPoints)
				{
					parms.points = StorytellerUtility.DefaultThreatPointsNow(parms.target);
				}
				if (def.Worker.CanFireNow(parms, false) && def.Worker.TryExecute(parms))
				{
					StorytellerComp comp = new StorytellerComp_SingleMTB();
					parms.target.StoryState.Notify_IncidentFired(new FiringIncident(def, comp, parms));
				}
			}
			// Quest_LFGaitOfAncientOne (alt)
			else if (UnityEngine.Random.value < TicksMidLong / (QuestMTBDays_GaitOfAncientOneQue * 60000f))
			{
				IncidentDef def = LFIncidentDefOf.Quest_LFGaitOfAncientOne;
				IncidentParms parms = new IncidentParms();
				parms.target = Find.World;
				if (def.category.needsParmsPoints)
				{
					parms.points = StorytellerUtility.DefaultThreatPointsNow(parms.target);
				}
				// CanFireNow gates this branch, but the incident is not executed here; the quest
				// is handed to a servant dragon instead.
				if (def.Worker.CanFireNow(parms, false))
				{
					int nowTick = Find.TickManager.TicksGame;
					// 900000 ticks is 15 days at 60000 ticks per day, so a new queue needs at
					// least that gap since the last one.
					if (nowTick > LastTick_QuestQueued_GaitOfAncientOne + 900000f)
					{
						IEnumerable<Pawn> servants = GetInteractivablePawn(LFDefOf.LF_PetiteServantDragon);
						// Needs at least one interactable player servant, and none of those
						// servants may already hold a quest.
						if ((servants.Any()) && (!servants.Any((Pawn x) => x.GetComp<CompLFServantDragonGenus>().HoldingQuest)))
						{
							Pawn servant = servants.RandomElement();
							CompLFServantDragonGenus servantComp = servant.GetComp<CompLFServantDragonGenus>();
							servantComp.HoldingQuest = true;
							servantComp.QuestHeldTick = nowTick;
							// Stamping the servant and the world component restarts the
							// 900000-tick gap.
							LastTick_QuestQueued_GaitOfAncientOne = nowTick;
							Messages.Message("MSG_PetiteServantDragonWantToTellYouSomething".Translate(servant.Label), servant, MessageTypeDefOf.NeutralEvent, true);
						}
					}
				}
			}
		}

		// ドラゴニア唯一性の判定用
		public static bool UniqueSpawnForbidden(ThingDef def, Thing thing = null, IntVec3? loc = null, Map map = null)
		{
			// For dragon defs, a spawn is refused if bit 4 is set or the stage is 0. Otherwise any
			// existing dragon refuses it, unless the thing being placed is that same dragon.
			if (CommonData.DragoniaDefs.Any((ThingDef x) => x == def))
			{
				LF_WorldManager comp = Find.World.GetComponent<LF_WorldManager>();
				if ((comp.DragoniaSpawnState & 4) == 4)
				{
					Log.Message(def.defName + " has already died.");
					return true;
				}
				if (comp.QuestStage_GaitOfAncientOne == 0)
				{
					Log.Message(def.defName + " cannot spawn without questline complete.");
					return true;
				}
				// AllPawnsAliveOrDead is used here, so a dead dragon kept among world pawns still
				// counts.
				int worldPawnNum = Find.WorldPawns.AllPawnsAliveOrDead.Count((Pawn x) => CommonData.DragoniaDefs.Any((ThingDef y) => y == x.def));
				int mapPawnNum = 0;
				foreach (Map one in Find.Maps)
				{
					mapPawnNum += one.mapPawns.AllPawns.Count((Pawn x) => CommonData.DragoniaDefs.Any((ThingDef y) => y == x.def));
				}
				// 被りがあれば
				if (worldPawnNum + mapPawnNum >= 1)
				{
					// ワールドに一人もいない && マップに一人いる && thingがPawn
					if ((worldPawnNum == 0 && mapPawnNum == 1) && (thing != null && loc.HasValue && map != null))
					{
						// マップにいるそれ
						Pawn thePawn = (thing as Pawn);
						// A shared ageTracker reference identifies the very same pawn. An
						// unspawned pawn with a holder is inside a container rather than on the
						// map, so placing it is allowed.
						Pawn pawn = map.mapPawns.AllPawns.FirstOrDefault((Pawn x) =>
							(CommonData.DragoniaDefs.Any((ThingDef y) => y == x.def)) &&
							(!x.Spawned) &&
							(x.holdingOwner != null || x.ParentHolder != null) &&
							(x.ageTracker == thePawn.ageTracker)
						);
						// そもそも異なる個体・・・
						if (pawn != null)
						{
							return false;
						}
					}
					// ワールドに一人おり、マップに誰もいない
					else if ((worldPawnNum + mapPawnNum == 1) && (thing != null && loc.HasValue && map != null))
					{
						// ワールドにいるそれ
						Pawn thePawn = (thing as Pawn);
						// Allowed only if that world dragon travels in a player-controlled caravan
						// and is the pawn being placed.
						Pawn pawn = Find.WorldPawns.AllPawnsAliveOrDead.FirstOrDefault((Pawn x) =>
							(CommonData.DragoniaDefs.Any((ThingDef y) => y == x.def)) &&
							(CaravanUtility.IsPlayerControlledCaravanMember(x)) &&
							(x.ageTracker == thePawn.ageTracker)
						);
						// そもそも異なる個体・・・
						if (pawn != null)
						{
							return false;
						}
					}
					return true;
				}
			}
			// Servant dragons allow up to three, counting only living world pawns. A total under 3
			// never refuses; a total over 3 always refuses.
			if (def == LFDefOf.LF_PetiteServantDragon)
			{
				int worldPawnNum = Find.WorldPawns.AllPawnsAlive.Count((Pawn x) => x.def == LFDefOf.LF_PetiteServantDragon);
				int mapPawnNum = 0;
				foreach (Map one in Find.Maps)
				{
					mapPawnNum += one.mapPawns.AllPawns.Count((Pawn x) => x.def == LFDefOf.LF_PetiteServantDragon);
				}
				// At exactly 3 the same-pawn exceptions apply. For example, 2 on maps and 1 in a
				// caravan reach the second branch, which allows that caravan servant back.
				if (worldPawnNum + mapPawnNum >= 3)
				{
					// ワールドに一人もいない && マップにいる && thingがPawn
					if ((worldPawnNum == 0 && mapPawnNum <= 3) && (thing != null && loc.HasValue && map != null))
					{
						// マップにいるそれ
						Pawn thePawn = (thing as Pawn);
						Pawn pawn = map.mapPawns.AllPawns.FirstOrDefault((Pawn x) =>
							(x.def == LFDefOf.LF_PetiteServantDragon) &&
							(!x.Spawned) &&
							(x.holdingOwner != null || x.ParentHolder != null) &&
							(x.ageTracker == thePawn.ageTracker)
						);
						// そもそも異なる個体・・・
						if (pawn != null)
						{
							return false;
						}
					}
					// ワールドに一人以上いる
					else if ((worldPawnNum + mapPawnNum <= 3) && (thing != null && loc.HasValue && map != null))
					{
						// ワールドにいるそれ
						Pawn thePawn = (thing as Pawn);
						Pawn pawn = Find.WorldPawns.AllPawnsAlive.FirstOrDefault((Pawn x) =>
							(x.def == LFDefOf.LF_PetiteServantDragon) &&
							(CaravanUtility.IsPlayerControlledCaravanMember(x)) &&
							(x.ageTracker == thePawn.ageTracker)
						);
						// そもそも異なる個体・・・
						if (pawn != null)
						{
							return false;
						}
					}
					return true;
				}
			}
			// Defs outside these two groups are never refused.
			return false;
		}

		/// <summary>
		/// Counts living player-faction pawns of the pawn's race in the world list and on maps, and
		/// returns true once the count reaches that race's limit. Races missing from JoinLimit are
		/// never over.
		/// </summary>
		public static bool JoinLimitIsOver(Pawn pawn)
		{
			LF_WorldManager comp = Find.World.GetComponent<LF_WorldManager>();
			int members;
			foreach (KeyValuePair<ThingDef, int> pair in comp.JoinLimit)
			{
				if (pair.Key == pawn.def)
				{
					members = Find.WorldPawns.AllPawnsAlive.Count((Pawn x) => x.def == pair.Key && x.Faction != null && x.Faction.IsPlayer);
					foreach (Map one in Find.Maps)
					{
						members += one.mapPawns.AllPawns.Count((Pawn x) => x.def == pair.Key && x.Faction != null && x.Faction.IsPlayer);
						// The comparison runs only after a map's pawns are added, so with no maps
						// loaded this cannot return true.
						if (members >= pair.Value)
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Fills the table with each race's shortfall: its limit minus living pawns of that race of
		/// any faction. For example, a Lefca limit of 2 with one living Lefca gives an entry of 1.
		/// An empty table returns false.
		/// </summary>
		public static bool FindOutQuestSpawnableTable(out Dictionary<PawnKindDef, int> table)
		{
			table = new Dictionary<PawnKindDef, int>();
			if (Find.World == null)
			{
				return false;
			}
			// While either site type exists, neither quest table is offered.
			if (Find.WorldObjects.Sites.Any((Site x) => x.parts.Any((SitePart y) => y.def == LFSitePartDefOf.FindOutSurvivor || y.def == LFSitePartDefOf.GaitOfAncientOne)))
			{
				return false;
			}
			LF_WorldManager comp = Find.World.GetComponent<LF_WorldManager>();
			foreach (KeyValuePair<ThingDef, int> pair in comp.JoinLimit)
			{
				int men = Find.WorldPawns.AllPawnsAlive.Count((Pawn x) => x.def == pair.Key);
				foreach (Map one in Find.Maps)
				{
					men += one.mapPawns.AllPawns.Count((Pawn x) => x.def == pair.Key);
				}
				int missing = pair.Value - men;
				if (missing > 0)
				{
					PawnKindDef spawnKindDef = null;
					if (pair.Key == LFDefOf.LF_Foxia)
						spawnKindDef = LFPawnKindDefOf.LF_Foxia;
					if (pair.Key == LFDefOf.LF_Lefca)
						spawnKindDef = LFPawnKindDefOf.LF_Lefca;
					if (pair.Key == LFDefOf.LF_Wolvern)
						spawnKindDef = LFPawnKindDefOf.LF_Wolvern;
					if (pair.Key == LFDefOf.LF_Glacia)
						spawnKindDef = LFPawnKindDefOf.LF_Glacia;
					if (pair.Key == LFDefOf.LF_Flammelia)
						spawnKindDef = LFPawnKindDefOf.LF_Flammelia;
					if (pair.Key == LFDefOf.LF_PetiteServantDragon)
						spawnKindDef = LFPawnKindDefOf.LF_PetiteServantDragon;
					// A key with no matching kind empties the table and returns false, so no
					// partial table is returned.
					if (spawnKindDef == null)
					{
						Log.Message("FindOutQuestSpawnableTable kindDef error in " + pair.Key.label + "/" + pair.Value.ToString());
						table.Clear();
						return false;
					}
					table.Add(spawnKindDef, missing);
				}
			}
			if (!(table.Any()))
				return false;
			return true;
		}

		/// <summary>
		/// Covers only servant dragons and the dragon, and only when the player already owns at
		/// least one servant dragon.
		/// </summary>
		public static bool GaitOfAncientOneQuestSpawnableTable(out Dictionary<PawnKindDef, int> table)
		{
			table = new Dictionary<PawnKindDef, int>();
			if (Find.World == null)
			{
				return false;
			}
			if (Find.WorldObjects.Sites.Any((Site x) => x.parts.Any((SitePart y) => y.def == LFSitePartDefOf.FindOutSurvivor || y.def == LFSitePartDefOf.GaitOfAncientOne)))
			{
				return false;
			}
			// World pawns are checked first; maps are scanned only if none is found, and the scan
			// stops at the first hit, since only a nonzero count matters.
			int dragonsNum = Find.WorldPawns.AllPawnsAlive.Count((Pawn x) =>
				(x.def == LFDefOf.LF_PetiteServantDragon) &&
				(x.Faction != null && x.Faction.IsPlayer)
			);
			if (dragonsNum == 0)
			{
				foreach (Map one in Find.Maps)
				{
					dragonsNum += one.mapPawns.AllPawns.Count((Pawn x) =>
						(x.def == LFDefOf.LF_PetiteServantDragon) &&
						(x.Faction != null && x.Faction.IsPlayer)
					);
					if (dragonsNum > 0)
					{
						break;
					}
				}
			}
			// no servant dragons...?
			if (dragonsNum == 0)
			{
				return false;
			}
			LF_WorldManager comp = Find.World.GetComponent<LF_WorldManager>();
			foreach (KeyValuePair<ThingDef, int> pair in comp.JoinLimit)
			{
				if (pair.Key == LFDefOf.LF_PetiteServantDragon)
				{
					// Dead world pawns count here, unlike in the survivor table, so dead servants
					// still use up the limit of 3.
					int men = Find.WorldPawns.AllPawnsAliveOrDead.Count((Pawn x) => x.def == pair.Key);
					foreach (Map one in Find.Maps)
					{
						men += one.mapPawns.AllPawns.Count((Pawn x) => x.def == pair.Key);
					}
					int missing = pair.Value - men;
					if (missing > 0)
					{
						PawnKindDef spawnKindDef = LFPawnKindDefOf.LF_PetiteServantDragon;
						table.Add(spawnKindDef, missing);
					}
				}
			}
			// has dragonia quest completed?
			// まだクリアしてないが、当該クエストを発動させる事が出来る
			if ((comp.DragoniaSpawnState & 4) == 0 && comp.QuestStage_GaitOfAncientOne < 200)
			{
				// Stage 1 is forced for a moment so that UniqueSpawnForbidden skips its stage-0
				// refusal and checks only death and duplicates; the stored stage is restored right
				// after.
				int questStageStorage = comp.QuestStage_GaitOfAncientOne;
				comp.QuestStage_GaitOfAncientOne = 1;
				if (!UniqueSpawnForbidden(LFDefOf.LF_Dragonia))
				{
					PawnKindDef spawnKindDef = LFPawnKindDefOf.LF_Dragonia;
					table.Add(spawnKindDef, 1);
				}
				comp.QuestStage_GaitOfAncientOne = questStageStorage;
			}
			if (!(table.Any()))
				return false;
			return true;
		}

		/// <summary>
		/// Lazy: maps are scanned as the caller enumerates, so calling Any and then RandomElement
		/// scans them again. Only spawned player pawns that can casually interact now are yielded.
		/// </summary>
		public static IEnumerable<Pawn> GetInteractivablePawn(ThingDef def)
		{
			foreach (Map map in Find.Maps)
			{
				foreach (Pawn pawn in map.mapPawns.AllPawnsSpawned.Where((Pawn x) => x.def == def && x.Faction != null && x.Faction.IsPlayer && x.CanCasuallyInteractNow()))
				{
					yield return pawn;
				}
			}
			yield break;
		}

		public void AchieveUpdate()
		{
			if (Find.World == null)
				return;
			int state = AchieveState;
			if ((state & 1) == 1)
			{
				if (!AchieveCheck_JoinLimit())
					AchieveState = state & 0xFE;
			}
		}

		/// <summary>
		/// Qualifies only while the bit is set, each race except the servant dragon is limited to
		/// 1, and no race has more living player pawns than its limit. Without a world, only the
		/// settings are checked.
		/// </summary>
		public static bool AchieveCheck_JoinLimit()
		{
			if (Find.World != null)
			{
				LF_WorldManager comp = Find.World.GetComponent<LF_WorldManager>();
				bool qualifies = (comp.AchieveState & 1) == 1 &&
					comp.JoinLimit[LFDefOf.LF_Foxia] == 1 &&
					comp.JoinLimit[LFDefOf.LF_Lefca] == 1 &&
					comp.JoinLimit[LFDefOf.LF_Wolvern] == 1 &&
					comp.JoinLimit[LFDefOf.LF_Glacia] == 1 &&
					comp.JoinLimit[LFDefOf.LF_Flammelia] == 1;
				if (!qualifies)
					return false;
				foreach (KeyValuePair<ThingDef, int> pair in comp.JoinLimit)
				{
					int members = Find.WorldPawns.AllPawnsAlive.Count((Pawn x) =>
						x.def == pair.Key &&
						x.Faction != null && x.Faction.IsPlayer
					);
					foreach (Map map in Find.Maps)
					{
						members += map.mapPawns.AllPawns.Count((Pawn x) =>
							x.def == pair.Key &&
							x.Faction != null && x.Faction.IsPlayer
						);
						// The test is strictly greater, so reaching a limit still qualifies: one
						// Foxia under a limit of 1 passes, while two fail.
						if (members > pair.Value)
						{
							return false;
						}
					}
				}
			}
			else
			{
				return LostForestSettings.JoinLimit_Foxia == 1 &&
					LostForestSettings.JoinLimit_Lefca == 1 &&
					LostForestSettings.JoinLimit_Wolvern == 1 &&
					LostForestSettings.JoinLimit_Glacia == 1 &&
					LostForestSettings.JoinLimit_Flammelia == 1;
			}
			return true;
		}
	}
}
