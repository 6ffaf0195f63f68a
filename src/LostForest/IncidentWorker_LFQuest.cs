/*
 * The worker of both quest incidents: the survivor quest and the Ancient One quest. It can fire while its quest
 * table has a free slot; firing takes one kind from the table at random, makes that pawn a world pawn (a Dragonia
 * then holds the Ancient One's quest), puts the quest's site on a new tile and sends a letter naming the pawn.
 */
using System.Collections.Generic;
using RimWorld;
using RimWorld.Planet;
using Verse;

namespace LostForest
{
	public class IncidentWorker_LFQuest : IncidentWorker
	{
		private bool IsGaitOfAncientOne => this.def == LFIncidentDefOf.Quest_LFGaitOfAncientOne;

		private bool SpawnableTable(out Dictionary<PawnKindDef, int> table)
		{
			return IsGaitOfAncientOne ? LF_WorldManager.GaitOfAncientOneQuestSpawnableTable(out table) : LF_WorldManager.FindOutQuestSpawnableTable(out table);
		}

		protected override bool CanFireNowSub(IncidentParms parms)
		{
			return SpawnableTable(out _);
		}

		protected override bool TryExecuteWorker(IncidentParms parms)
		{
			if (!SpawnableTable(out Dictionary<PawnKindDef, int> table) || !TileFinder.TryFindNewSiteTile(out int tile))
			{
				return false;
			}
			Pawn pawn = PawnGenerator.GeneratePawn(table.Keys.RandomElement());
			CompLFPureBloodOfAzureDrarr comp = pawn.GetComp<CompLFPureBloodOfAzureDrarr>();
			if (comp != null)
			{
				comp.HoldQuest_GaitOfAncientOne = true;
			}
			Find.WorldPawns.PassToWorld(pawn);
			Site site = IsGaitOfAncientOne
				? SiteMaker.MakeSite(LFSiteCoreDefOf.GaitOfAncientOne, LFSitePartDefOf.GaitOfAncientOne, tile, null)
				: SiteMaker.MakeSite(LFSiteCoreDefOf.FindOutSurvivor, LFSitePartDefOf.FindOutSurvivor, tile, null);
			Find.WorldObjects.Add(site);
			Find.LetterStack.ReceiveLetter(("LetterLabel_" + this.def.defName).Translate(), ("LetterText_" + this.def.defName).Translate(pawn), LetterDefOf.PositiveEvent, null, null);
			return true;
		}
	}
}
