/*
 * A worn light source that burns fuel: its lantern data lists the fuels it takes, its filter says which of them
 * the player allows, and curFuel is what it holds now.
 */
using System.Collections.Generic;
using LostForest.Data;
using RimWorld;

namespace LostForest
{
    public class LightSourceApparel : Apparel
    {
        public LanternData data;

        public List<ThingFilterForLantern> filter = new List<ThingFilterForLantern>();

        public float curFuel;
    }

    /// <summary>
    /// Whether the fuel named by thingDef (a defName) is allowed.
    /// </summary>
    public class ThingFilterForLantern
    {
        public string thingDef;

        public bool Allowed;
    }
}
