/*
 * Offers the spring job only when three things hold: the mod setting allows it, the outdoor
 * temperature is at least 15 degrees above the pawn's ComfyTemperatureMin, and LF_TerrainUtility
 * finds a spring cell from the pawn's position. The job gets that cell as target A and the spring
 * thing on it as target B.
 */
using System.Collections.Generic;

using UnityEngine;
using RimWorld;
using Verse;
using Verse.AI;
using Verse.Sound;

namespace LostForest
{
    public  class JoyGiver_LFRefleshInSpring : JoyGiver
    {
        //微改自原版JoyGiver_WatchBuilding
        public override Job TryGiveJob(Pawn pawn)
        {
            if (!LostForestSettings.UseColdSpringForChilling)
                return null;
            // For example, a ComfyTemperatureMin of 16 needs an outdoor temperature of 31 or more.
            if (pawn.Map.mapTemperature.OutdoorTemp < pawn.GetStatValue(StatDefOf.ComfyTemperatureMin) + 15)
                return null;
            IntVec3 c;
            if (!LF_TerrainUtility.TryFindSpringCell(pawn.Position, pawn, out c))
                return null;
            // List.Find returns null when no LF_Spring thing stands on the cell, leaving target B
            // empty.
            Thing springThingInRange = c.GetThingList(pawn.Map).Find(x => x.def == LFDefOf.LF_Spring);

            return new Job(def.jobDef, c, springThingInRange);
        }

        private static List<Thing> candidates = new List<Thing>();
    }
}
