/*
 * Searches from the pawn's position for a hot spring cell and builds a job with that cell as A and
 * the LF_HotSpring thing on it as B, the targets JobDriver_LFRestInHotSpring reads. If no cell is
 * found, no job is given.
 */
using System.Collections.Generic;
using RimWorld;
using Verse;
using Verse.AI;

namespace LostForest
{
	public class JoyGiver_LFRestInHotSpring : JoyGiver
	{
		private static List<Thing> candidates = new List<Thing>();

		public override Job TryGiveJob(Pawn pawn)
		{
		    if (!LF_TerrainUtility.TryFindHotSpringCell(pawn.Position, pawn, out IntVec3 cell3))
		    {
			    return null;
		    }

		    Thing thing = cell3.GetThingList(pawn.Map).Find(x => x.def == LFDefOf.LF_HotSpring);
			return new Job(this.def.jobDef, new LocalTargetInfo(cell3), new LocalTargetInfo(thing));
            
		}
	}
}
