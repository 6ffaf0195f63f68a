/*
 * Gives pawns a thought while they stand near a holy wood sapling, and defines comp properties
 * whose purification interval defaults to 5000 ticks.
 */
using System.Collections.Generic;
using UnityEngine;
using Verse;
using Verse.AI;
using RimWorld;
using Verse.Sound;

namespace LostForest
{
    public class ThoughtWorker_ElderTreeSapling : ThoughtWorker
    {
        private float Radius = LFDefOf.LF_HolyWoodSapling.specialDisplayRadius;
		protected override ThoughtState CurrentStateInternal(Pawn p)
		{
			// A pawn with no faction is not hostile.
			if (!p.Spawned || (p.Faction != null && p.Faction.HostileTo(Faction.OfPlayer)))
			{
				return false;
			}
			List<Thing> list = p.Map.listerThings.ThingsOfDef(LFDefOf.LF_HolyWoodSapling);
			for (int i = 0; i < list.Count; i++)
			{
				// Returns true on the first sapling on the pawn's map within Radius. Radius is
				// taken from the sapling def's specialDisplayRadius when the worker is created.
				if (p.Position.InHorDistOf(list[i].Position, Radius))
				{
					return true;
				}
			}
			return false;
		}
    }

	public class CompProperties_HolyWoodPurification : CompProperties
	{
		public int intervalTicks = 5000;
		public CompProperties_HolyWoodPurification()
		{
			this.compClass = typeof(CompHolyWoodPurification);
		}
	}
}
