/*
 * A component that, on each spawn, copies a damage multiplier and a limit from its properties,
 * keeping each within fixed ranges. The multiplier is adopted only if it differs from 1 and
 * already lies within 0.1–2; for example, a value of 3 leaves it at 1. The limit is adopted when
 * positive and clamped to 0.1–99999, so 0.05 becomes 0.1, and otherwise stays -1.
 */
using UnityEngine;
using Verse;

namespace LostForest
{
    public class CompLFDamageResistance : ThingComp
    {
        private const float MultMin = 0.1f;

        private const float MultMax = 2f;

        private const float LimMin = 0.1f;

        private const float LimMax = 99999f;

        protected float mult = 1f;

        protected float lim = -1f;

        public float Mult
        {
            get
            {
                return mult;
            }
            protected set
            {
                mult = value;
            }
        }

        public float Lim
        {
            get
            {
                return lim;
            }
            protected set
            {
                lim = value;
            }
        }

        public CompProperties_LFDamageResistance Props
        {
            get
            {
                return (CompProperties_LFDamageResistance)props;
            }
        }

        public override void PostSpawnSetup(bool respawningAfterLoad)
        {
            base.PostSpawnSetup(respawningAfterLoad);
            Pawn pawn = parent as Pawn;
            if (Props.Mult != 1f && Props.Mult >= MultMin && Props.Mult <= MultMax)
            {
                Mult = Mathf.Clamp(Props.Mult, MultMin, MultMax);
            }
            if (Props.Lim > 0f)
            {
                Lim = Mathf.Clamp(Props.Lim, LimMin, LimMax);
            }
        }
    }
}
