/*
 * Produces LFJob_AnimalRetreat jobs for player-faction pawns. A pawn that is already retreating
 * keeps its current cell; otherwise a flee cell 8 away from its last attacked target and its
 * current aim target is found. No job is given when that cell is the pawn's own position.
 */
using System.Collections.Generic;
using RimWorld;
using Verse;
using Verse.AI;
using UnityEngine;

namespace LostForest
{
	public class JobGiver_LFAnimalRetreat : ThinkNode_JobGiver
	{
		private static List<Thing> tmpThings = new List<Thing>();

		protected override Job TryGiveJob(Pawn pawn)
		{
			// The danger passed as target B is the current aim target, or the last attacked target
			// if there is no aim target.
			var danger = pawn.TargetCurrentlyAimingAt.Thing;
			if (danger == null) danger = pawn.LastAttackedTarget.Thing;

			if (pawn.Faction != Faction.OfPlayer)
			{
				return null;
			}
			IntVec3 cell;
			if (pawn.CurJob != null && pawn.CurJob.def == LFJobDefOf.LFJob_AnimalRetreat)
			{
				// Reusing the current cell keeps a retreating pawn heading to the same spot each
				// time this node runs.
				cell = pawn.CurJob.targetA.Cell;
			}
			else
			{
				tmpThings.Clear();
				tmpThings.Add(pawn.LastAttackedTarget.Thing);
				tmpThings.Add(pawn.TargetCurrentlyAimingAt.Thing);
				cell = CellFinderLoose.GetFleeDest(pawn, tmpThings, 8f);
			}
			if (cell != pawn.Position)
			{
				return new Job(LFJobDefOf.LFJob_AnimalRetreat, cell, danger);
			}
			tmpThings.Clear();
			return null;
		}
	}
}
