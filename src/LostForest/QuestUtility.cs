/*
 * The dialogs of the two dragon quests. A servant dragon's quest (00) asks the player to seek the Ancient One:
 * accepting opens the quest line and fires its incident; either answer ends every servant dragon's held quest. The
 * Dragonia's quest (01) asks it to join: accepting makes it join the player and completes the quest line.
 */
using System.Linq;
using RimWorld;
using Verse;

namespace LostForest
{
	public static class QuestUtility
	{
		public static void Do_LFQuest00()
		{
			Dialog_Event.SetTex(DiaType.Right, DiaTexPath.PetiteServantDragon_n);
			DiaNode node = new DiaNode("txt_LFQuest00_Text".Translate());
			DiaOption accept = new DiaOption("txt_LFQuest00_Accept".Translate());
			accept.resolveTree = true;
			accept.action = delegate
			{
				LF_WorldManager comp = Find.World.GetComponent<LF_WorldManager>();
				if (comp.QuestStage_GaitOfAncientOne == 0)
				{
					comp.QuestStage_GaitOfAncientOne = 1;
				}
				IncidentParms parms = new IncidentParms();
				parms.target = Find.World;
				IncidentWorker worker = LFIncidentDefOf.Quest_LFGaitOfAncientOne.Worker;
				if (worker.CanFireNow(parms, false))
				{
					worker.TryExecute(parms);
				}
				ClearServantDragonQuests();
			};
			node.options.Add(accept);
			DiaOption decline = new DiaOption("txt_LFQuest00_Decline".Translate());
			decline.resolveTree = true;
			decline.action = ClearServantDragonQuests;
			node.options.Add(decline);
			Find.WindowStack.Add(new Dialog_Event(node, true, false, "txt_LFQuest00_Title".Translate()));
		}

		public static void Do_LFQuest01(Pawn dragonia, Pawn pawn)
		{
			Dialog_Event.SetTex(DiaType.Right, DiaTexPath.Dragonia_n);
			DiaNode node = new DiaNode("txt_LFQuest01_Text".Translate(dragonia, pawn));
			DiaOption accept = new DiaOption("txt_LFQuest01_Accept".Translate());
			accept.resolveTree = true;
			accept.action = delegate
			{
				dragonia.SetFaction(Faction.OfPlayer, pawn);
				dragonia.GetComp<CompLFPureBloodOfAzureDrarr>().HoldQuest_GaitOfAncientOne = false;
				Find.World.GetComponent<LF_WorldManager>().QuestStage_GaitOfAncientOne = 200;
			};
			node.options.Add(accept);
			DiaOption decline = new DiaOption("txt_LFQuest01_Decline".Translate());
			decline.resolveTree = true;
			node.options.Add(decline);
			Find.WindowStack.Add(new Dialog_Event(node, true, false, "txt_LFQuest01_Title".Translate()));
		}

		private static void ClearServantDragonQuests()
		{
			foreach (Pawn servant in Find.Maps.SelectMany(x => x.mapPawns.AllPawns).Concat(Find.WorldPawns.AllPawnsAlive).Where(x => x.def == LFDefOf.LF_PetiteServantDragon))
			{
				CompLFServantDragonGenus comp = servant.GetComp<CompLFServantDragonGenus>();
				comp.HoldingQuest = false;
				comp.QuestHeldTick = -1;
			}
		}
	}
}
