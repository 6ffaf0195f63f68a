/*
 * Plain data holder pairing two ThingDefs with a fuel capacity, a per-day fuel use and a float for
 * each fuel ThingDef.
 */
using System.Collections.Generic;
using RimWorld;
using Verse;

namespace LostForest.Data
{
    public class LanternData
    {
        public ThingDef LantDef;
        public ThingDef GlowDef;
        public float fuelCap;
        public float fuelPerDay;
        public Dictionary<ThingDef,float> fuels;
    }
}
