/*
 * Works out the per-hit damage cap and damage threshold that a thing's props ask for when the
 * thing spawns, storing -1 wherever a value is turned off. Both values have a floor of 0.1 for
 * pawns and 1 for other things, and a ceiling of 99999.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using Verse;

namespace LostForest
{
    public class CompProperties_LFDamageClamperTWC : CompProperties
    {
        /// <summary>
        /// Zero or below turns the fixed cap off and leaves LimitHPRate to decide.
        /// </summary>
        public float LimitDamage = -1f;
        /// <summary>
        /// 1 means no cap based on hit points; a value below 1 caps damage at that share of max hit
        /// points.
        /// </summary>
        public float LimitHPRate = 1f;
        public float ThreshDamage = -1f;
        public List<DamageDef> exceptionDefs = new List<DamageDef>();
        public List<DamageDef> specifiedDefs = new List<DamageDef>();
        public CompProperties_LFDamageClamperTWC()
        {
            this.compClass = typeof(CompLFDamageClamperTWC);
        }
    }

    public class CompLFDamageClamperTWC : ThingComp
    {
        public float LimitAmount { get => this.damageLimit; protected set => this.damageLimit = value; }
        public float ThreshAmount { get => this.damageThresh; protected set => this.damageThresh = value; }
        public new CompProperties_LFDamageClamperTWC Props => (CompProperties_LFDamageClamperTWC)this.props;
        protected float damageLimit;
        protected float damageThresh;

        private const float DamageMinPawn = 0.1f;
        private const float DamageMinThing = 1f;

        public override void PostSpawnSetup(bool respawningAfterLoad)
        {
            base.PostSpawnSetup(respawningAfterLoad);
            float damageMin;
            Pawn exists = this.parent as Pawn;
            if (exists != null)
            {
                damageMin = DamageMinPawn;
            }
            else
            {
                damageMin = DamageMinThing;
            }
            if (this.Props.LimitDamage > 0f)
            {
                // A positive fixed cap wins over the rate; 0.05 on a pawn is raised to 0.1.
                this.damageLimit = Mathf.Clamp(this.Props.LimitDamage, damageMin, 99999f);
            }
            else if (this.Props.LimitHPRate != DamageMinThing)
            {
                // Reached when the rate isn't 1 (DamageMinThing equals 1). Max hit points 200 with
                // rate 0.25 gives 50; the rate is held to 0.001 through 1, and things without hit
                // points get -1.
                this.damageLimit = (this.parent.def.useHitPoints ? Mathf.Max(this.parent.MaxHitPoints * Mathf.Clamp(this.Props.LimitHPRate, 0.001f, 1f), damageMin) : -1f);
            }
            else
            {
                this.damageLimit = -1f;
            }
            if (this.Props.ThreshDamage > 0f)
            {
                // A positive threshold is clamped the same way as the fixed cap.
                this.damageThresh = Mathf.Clamp(this.Props.ThreshDamage, damageMin, 99999f);
                return;
            }
            this.damageThresh = -1f;
        }
    }
}
