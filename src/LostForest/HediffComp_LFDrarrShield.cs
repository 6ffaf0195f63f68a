/*
 * A hediff component for a timed shield. At creation it rolls its duration and starting HP from
 * its properties. Each tick it counts down and regenerates HP, and it asks for removal when either
 * the time or the HP runs out. Removal plays the broken-shield sound. Merging keeps the longer
 * remaining time.
 */
using RimWorld;
using UnityEngine;
using Verse;
using Verse.Sound;

namespace LostForest
{
    public class HediffComp_LFDrarrShield : HediffComp
    {
        public int ticksToDisappear;

        public float shieldHP;

        /// <summary>
        /// CompPostTick caps regeneration at a literal 80 regardless of Props.shieldHP.
        /// </summary>
        public const float shieldMaxHP = 80f;

        private HediffCompProperties_LFDrarrShield Props
        {
            get
            {
                return (HediffCompProperties_LFDrarrShield)props;
            }
        }

        public override bool CompShouldRemove
        {
            get
            {
                // True when the base asks for removal, the countdown has reached zero, or the HP
                // is spent.
                return !(!base.CompShouldRemove && ticksToDisappear > 0) || shieldHP <= 0f;
            }
        }

        public override void CompPostPostRemoved()
        {
            base.CompPostPostRemoved();
            SoundDefOf.EnergyShield_Broken.PlayOneShot(new TargetInfo(base.Pawn.Position, base.Pawn.Map));
        }

        public override void CompPostMake()
        {
            base.CompPostMake();
            ticksToDisappear = Props.durationTicks.RandomInRange;
            shieldHP = Props.shieldHP;
        }

        public override void CompPostTick(ref float severityAdjustment)
        {
            base.CompPostTick(ref severityAdjustment);
            ticksToDisappear--;
            // Regenerates 0.5 per tick while more than 420 ticks remain; from 900, that covers 479
            // ticks, after which the rate drops to 0.02.
            if (ticksToDisappear > 420)
            {
                shieldHP = Mathf.Min(shieldHP + 0.5f, 80f);
            }
            else
            {
                shieldHP = Mathf.Min(shieldHP + 0.02f, 80f);
            }
        }

        public override void CompPostMerged(Hediff other)
        {
            base.CompPostMerged(other);
            HediffComp_LFDrarrShield hediffComp_LFDrarrShield = other.TryGetComp<HediffComp_LFDrarrShield>();
            // Only the remaining time is merged; shield HP stays as it was.
            if (hediffComp_LFDrarrShield != null && hediffComp_LFDrarrShield.ticksToDisappear > ticksToDisappear)
            {
                ticksToDisappear = hediffComp_LFDrarrShield.ticksToDisappear;
            }
        }

        public override void CompExposeData()
        {
            Scribe_Values.Look(ref ticksToDisappear, "ticksToDisappear", 0);
            // A save without shieldHP loads 0, which CompShouldRemove treats as a spent shield.
            Scribe_Values.Look(ref shieldHP, "shieldHP", 0f);
        }

        public override string CompDebugString()
        {
            return "ticksToDisappear: " + ticksToDisappear;
        }
    }
}
