/*
 * Builds and spawns MoteThrown particles around a world position for the mod's lamps and sapling.
 * Every method bails out when the map's low-priority mote budget is saturated, and all but the two
 * flare methods also require loc to pass ShouldSpawnMotesAt. Each mote is made from an LFDefOf def
 * and given a random scale times size, a spin rate, a start angle, an exact position offset from
 * loc and a velocity, then spawned on the cell containing loc. The Stella methods spawn three
 * motes per call, choosing each mote's def independently at random.
 */
using RimWorld;
using System;
using Verse;
using UnityEngine;
using RimWorld.Planet;
using System.Runtime.Remoting.Messaging;
using System.Runtime.CompilerServices;

namespace LostForest
{
    public static class LFMoteMaker
    {
        /// <summary>
        /// Spawns one glow mote; size 2 gives a scale between 2.4 and 5.
        /// </summary>
        public static void ThrowParticleA_Sapling(Vector3 loc, Map map, float size)
		{
			if(!loc.ShouldSpawnMotesAt(map) || map.moteCounter.SaturatedLowPriority) { return;}
            // The cast needs the def's thing class to be MoteThrown or a subclass, otherwise it
            // throws InvalidCastException.
            var mote = (MoteThrown)ThingMaker.MakeThing(LFDefOf.Mote_LFGlowParticleA);
            mote.Scale = Rand.Range(1.2f, 2.5f) * size;
            mote.rotationRate = Rand.Range(-30f, 30f);
            // The x offset lies in [-0.5, 0.5) and the z offset in [-0.5, 0), so the mote starts
            // beside or below loc; values 0.2 and 0.2 give offset (-0.3, 0, -0.4).
            var loc_X = (UnityEngine.Random.value-0.5f);
            var loc_Y = (UnityEngine.Random.value*0.5f-0.5f);
            mote.exactPosition = loc + new Vector3(loc_X, 0f, loc_Y);
            // Integer arguments select the int overload of Rand.Range, so the heading is a whole
            // number of degrees near 0, with speed 0.1 to 0.3.
            mote.SetVelocity(Rand.Range(-20, 20), Rand.Range(0.10f, 0.30f));
            // The mote is placed on the cell holding loc, but exactPosition sets where it is
            // drawn, even when the offset crosses into a neighbouring cell.
            GenSpawn.Spawn(mote, loc.ToIntVec3(), map);
        }
        /// <summary>
        /// Called by CompOverlayDaliusSunLamp on alternate rare ticks; it checks only mote
        /// saturation, not ShouldSpawnMotesAt.
        /// </summary>
        public static void ThrowParticle_DaliusLampFlareA(Vector3 loc, Map map, float size)
        {
            if (map.moteCounter.SaturatedLowPriority) { return; }
            var mote = (MoteThrown)ThingMaker.MakeThing(LFDefOf.Mote_LFDaliusLampFlareA);
            mote.Scale = Rand.Range(1f, 1.5f) * size;
            // The spin rate is always positive, so every flare turns the same way, while the start
            // angle is spread over a full turn.
            mote.rotationRate = Rand.Range(15f, 25f);
            mote.exactRotation += UnityEngine.Random.value * 360f;
            // Fixed 0.2 along z from loc with zero velocity, so the flare stays put; with the
            // lamp's size 2 its scale is 2 to 3.
            mote.exactPosition = loc + new Vector3(0f, 0f, 0.2f);
            mote.SetVelocity(0, 0);
            GenSpawn.Spawn(mote, loc.ToIntVec3(), map);
        }
        /// <summary>
        /// Same as flare A except for the def it spawns.
        /// </summary>
        public static void ThrowParticle_DaliusLampFlareB(Vector3 loc, Map map, float size)
        {
            if (map.moteCounter.SaturatedLowPriority) { return; }
            var mote = (MoteThrown)ThingMaker.MakeThing(LFDefOf.Mote_LFDaliusLampFlareB);
            mote.Scale = Rand.Range(1f, 1.5f) * size;
            mote.rotationRate = Rand.Range(15f, 25f);
            mote.exactRotation += UnityEngine.Random.value * 360f;
            mote.exactPosition = loc + new Vector3(0f, 0f, 0.2f);
            mote.SetVelocity(0, 0);
            GenSpawn.Spawn(mote, loc.ToIntVec3(), map);
        }
        /// <summary>
        /// Three concentric rings at loc, each using the AA or AB def with even odds, layered from
        /// smallest to largest.
        /// </summary>
        public static void ThrowParticle_StellaLampGlowCirc(Vector3 loc, Map map, float size)
        {
            if (!loc.ShouldSpawnMotesAt(map) || map.moteCounter.SaturatedLowPriority) { return; }
            MoteThrown mote;
            float lotto = UnityEngine.Random.value;
            if (lotto < 0.5f)
            {
                mote = (MoteThrown)ThingMaker.MakeThing(LFDefOf.Mote_LFStellaLampGlowAA);
            }
            else
            {
                mote = (MoteThrown)ThingMaker.MakeThing(LFDefOf.Mote_LFStellaLampGlowAB);
            }
            // The inner ring's scale equals size exactly, with spin anywhere in ±25.
            mote.Scale = 1f * size;
            mote.rotationRate = Rand.Range(-25f, 25f);
            // The start angle lies up to 30 degrees behind the spin direction: a rate of 20 gives
            // a start in (-30, 0]. Mathf.Sign returns 1 for a rate of exactly 0.
            mote.exactRotation = UnityEngine.Random.value * -30f * Mathf.Sign(mote.rotationRate);
            mote.exactPosition = loc;
            mote.SetVelocity(0f, 0f);
            GenSpawn.Spawn(mote, loc.ToIntVec3(), map, WipeMode.Vanish);
            MoteThrown mote2;
            lotto = UnityEngine.Random.value;
            if (lotto < 0.5f)
            {
                mote2 = (MoteThrown)ThingMaker.MakeThing(LFDefOf.Mote_LFStellaLampGlowAA);
            }
            else
            {
                mote2 = (MoteThrown)ThingMaker.MakeThing(LFDefOf.Mote_LFStellaLampGlowAB);
            }
            // The middle ring is 1.25 to 1.3 times size and spins at a magnitude of 20 to 30 in a
            // random direction, never slower than 20.
            mote2.Scale = Rand.Range(1.25f, 1.3f) * size;
            lotto = UnityEngine.Random.value;
            if (lotto < 0.5f)
            {
                mote2.rotationRate = Rand.Range(20f, 30f);
            }
            else
            {
                mote2.rotationRate = Rand.Range(-30f, -20f);
            }
            mote2.exactRotation = UnityEngine.Random.value * -30f * Mathf.Sign(mote2.rotationRate);
            mote2.exactPosition = loc;
            mote2.SetVelocity(0f, 0f);
            GenSpawn.Spawn(mote2, loc.ToIntVec3(), map, WipeMode.Vanish);
            MoteThrown mote3;
            lotto = UnityEngine.Random.value;
            if (lotto < 0.5f)
            {
                mote3 = (MoteThrown)ThingMaker.MakeThing(LFDefOf.Mote_LFStellaLampGlowAA);
            }
            else
            {
                mote3 = (MoteThrown)ThingMaker.MakeThing(LFDefOf.Mote_LFStellaLampGlowAB);
            }
            mote3.Scale = Rand.Range(1.5f, 1.6f) * size;
            // The outer ring negates the middle ring's rate and adds ±5, so it always
            // counter-rotates: a middle rate of 22 gives an outer rate between -27 and -17.
            mote3.rotationRate = -mote2.rotationRate + Rand.Range(-5f, 5f);
            mote3.exactRotation = UnityEngine.Random.value * -30f * Mathf.Sign(mote3.rotationRate);
            mote3.exactPosition = loc;
            mote3.SetVelocity(0f, 0f);
            GenSpawn.Spawn(mote3, loc.ToIntVec3(), map, WipeMode.Vanish);
        }
        /// <summary>
        /// Spawns three falling glow motes in left, centre and right bands just below loc.
        /// </summary>
        public static void ThrowParticle_StellaLampGlowFall(Vector3 loc, Map map, float size)
        {
            if (!loc.ShouldSpawnMotesAt(map) || map.moteCounter.SaturatedLowPriority) { return; }
            ThingDef moteDef;
            float lotto = UnityEngine.Random.value;
            // Cut points 0.33 and 0.67 give B, C and D chances of about 0.33, 0.34 and 0.33; the
            // same draw repeats for each of the three motes.
            if (lotto < 0.33f)
            {
                moteDef = LFDefOf.Mote_LFStellaLampGlowB;
            }
            else if (lotto < 0.67f)
            {
                moteDef = LFDefOf.Mote_LFStellaLampGlowC;
            }
            else
            {
                moteDef = LFDefOf.Mote_LFStellaLampGlowD;
            }
            MoteThrown mote = (MoteThrown)ThingMaker.MakeThing(moteDef);
            mote.Scale = Rand.Range(1f, 2f) * size;
            mote.rotationRate = Rand.Range(-25f, 25f);
            mote.exactRotation = UnityEngine.Random.value * 360f;
            // Left band: x from -0.4 to -0.15 and z from -0.25 to -0.15 relative to loc; the
            // centre and right motes below use x of -0.25 to 0.25 and 0.15 to 0.4 with the same z
            // range.
            mote.exactPosition = loc + new Vector3(Rand.Range(-0.4f, -0.15f), 0f, Rand.Range(-0.25f, -0.15f));
            // The heading stays within 0.05 degrees of 0 and the speed is negative, so the mote
            // drifts backward along that heading, the same way its z offset leans.
            mote.SetVelocity(Rand.Range(-0.05f, 0.05f), Rand.Range(-0.15f, -0.05f));
            GenSpawn.Spawn(mote, loc.ToIntVec3(), map, WipeMode.Vanish);
            lotto = UnityEngine.Random.value;
            if (lotto < 0.33f)
            {
                moteDef = LFDefOf.Mote_LFStellaLampGlowB;
            }
            else if (lotto < 0.67f)
            {
                moteDef = LFDefOf.Mote_LFStellaLampGlowC;
            }
            else
            {
                moteDef = LFDefOf.Mote_LFStellaLampGlowD;
            }
            MoteThrown mote2 = (MoteThrown)ThingMaker.MakeThing(moteDef);
            mote2.Scale = Rand.Range(1f, 2f) * size;
            mote2.rotationRate = Rand.Range(-25f, 25f);
            mote2.exactRotation = UnityEngine.Random.value * 360f;
            mote2.exactPosition = loc + new Vector3(Rand.Range(-0.25f, 0.25f), 0f, Rand.Range(-0.25f, -0.15f));
            mote2.SetVelocity(Rand.Range(-0.05f, 0.05f), Rand.Range(-0.15f, -0.05f));
            GenSpawn.Spawn(mote2, loc.ToIntVec3(), map, WipeMode.Vanish);
            lotto = UnityEngine.Random.value;
            if (lotto < 0.33f)
            {
                moteDef = LFDefOf.Mote_LFStellaLampGlowB;
            }
            else if (lotto < 0.67f)
            {
                moteDef = LFDefOf.Mote_LFStellaLampGlowC;
            }
            else
            {
                moteDef = LFDefOf.Mote_LFStellaLampGlowD;
            }
            MoteThrown mote3 = (MoteThrown)ThingMaker.MakeThing(moteDef);
            mote3.Scale = Rand.Range(1f, 2f) * size;
            mote3.rotationRate = Rand.Range(-25f, 25f);
            mote3.exactRotation = UnityEngine.Random.value * 360f;
            mote3.exactPosition = loc + new Vector3(Rand.Range(0.15f, 0.4f), 0f, Rand.Range(-0.25f, -0.15f));
            mote3.SetVelocity(Rand.Range(-0.05f, 0.05f), Rand.Range(-0.15f, -0.05f));
            GenSpawn.Spawn(mote3, loc.ToIntVec3(), map, WipeMode.Vanish);
        }
        /// <summary>
        /// Seasonal version of the falling glow: the season picks a pair of defs, then each of
        /// three motes takes A or B with even odds.
        /// </summary>
        public static void ThrowParticle_StellaLampGlowSeason(Vector3 loc, Map map, float size, Season season)
        {
            if (!loc.ShouldSpawnMotesAt(map) || map.moteCounter.SaturatedLowPriority) { return; }
            ThingDef mote_animA;
            ThingDef mote_animB;
            switch (season)
            {
                case Season.Spring:
                    mote_animA = LFDefOf.Mote_LFStellaLampSprA;
                    mote_animB = LFDefOf.Mote_LFStellaLampSprB;
                    break;
                case Season.Summer:
                    mote_animA = LFDefOf.Mote_LFStellaLampSumA;
                    mote_animB = LFDefOf.Mote_LFStellaLampSumB;
                    break;
                case Season.Fall:
                    mote_animA = LFDefOf.Mote_LFStellaLampAutA;
                    mote_animB = LFDefOf.Mote_LFStellaLampAutB;
                    break;
                case Season.Winter:
                    mote_animA = LFDefOf.Mote_LFStellaLampWinA;
                    mote_animB = LFDefOf.Mote_LFStellaLampWinB;
                    break;
                // Permanent seasons reuse the summer and winter pairs.
                case Season.PermanentSummer:
                    mote_animA = LFDefOf.Mote_LFStellaLampSumA;
                    mote_animB = LFDefOf.Mote_LFStellaLampSumB;
                    break;
                case Season.PermanentWinter:
                    mote_animA = LFDefOf.Mote_LFStellaLampWinA;
                    mote_animB = LFDefOf.Mote_LFStellaLampWinB;
                    break;
                // Any other season value, such as Season.Undefined, spawns nothing.
                default:
                    return;
            }
            ThingDef moteDef;
            float lotto = UnityEngine.Random.value;
            if (lotto < 0.5f)
            {
                moteDef = mote_animA;
            }
            else
            {
                moteDef = mote_animB;
            }
            MoteThrown mote = (MoteThrown)ThingMaker.MakeThing(moteDef);
            mote.Scale = Rand.Range(1f, 2f) * size;
            // The ±35 spin range is wider than the falling glow's ±25; positions and velocities
            // match ThrowParticle_StellaLampGlowFall band by band.
            mote.rotationRate = Rand.Range(-35f, 35f);
            mote.exactRotation = UnityEngine.Random.value * 360f;
            mote.exactPosition = loc + new Vector3(Rand.Range(-0.4f, -0.15f), 0f, Rand.Range(-0.25f, -0.15f));
            mote.SetVelocity(Rand.Range(-0.05f, 0.05f), Rand.Range(-0.15f, -0.05f));
            GenSpawn.Spawn(mote, loc.ToIntVec3(), map, WipeMode.Vanish);
            lotto = UnityEngine.Random.value;
            if (lotto < 0.5f)
            {
                moteDef = mote_animA;
            }
            else
            {
                moteDef = mote_animB;
            }
            MoteThrown mote2 = (MoteThrown)ThingMaker.MakeThing(moteDef);
            mote2.Scale = Rand.Range(1f, 2f) * size;
            mote2.rotationRate = Rand.Range(-35f, 35f);
            mote2.exactRotation = UnityEngine.Random.value * 360f;
            mote2.exactPosition = loc + new Vector3(Rand.Range(-0.25f, 0.25f), 0f, Rand.Range(-0.25f, -0.15f));
            mote2.SetVelocity(Rand.Range(-0.05f, 0.05f), Rand.Range(-0.15f, -0.05f));
            GenSpawn.Spawn(mote2, loc.ToIntVec3(), map, WipeMode.Vanish);
            lotto = UnityEngine.Random.value;
            if (lotto < 0.5f)
            {
                moteDef = mote_animA;
            }
            else
            {
                moteDef = mote_animB;
            }
            MoteThrown mote3 = (MoteThrown)ThingMaker.MakeThing(moteDef);
            mote3.Scale = Rand.Range(1f, 2f) * size;
            mote3.rotationRate = Rand.Range(-35f, 35f);
            mote3.exactRotation = UnityEngine.Random.value * 360f;
            mote3.exactPosition = loc + new Vector3(Rand.Range(0.15f, 0.4f), 0f, Rand.Range(-0.25f, -0.15f));
            mote3.SetVelocity(Rand.Range(-0.05f, 0.05f), Rand.Range(-0.15f, -0.05f));
            GenSpawn.Spawn(mote3, loc.ToIntVec3(), map, WipeMode.Vanish);
        }
        /// <summary>
        /// Same placement, scale and velocity rules as ThrowParticleA_Sapling, using the animation
        /// test def.
        /// </summary>
        public static void ThrowMoteAnimTest(Vector3 loc, Map map, float size)
        {
            if (!loc.ShouldSpawnMotesAt(map) || map.moteCounter.SaturatedLowPriority) { return; }
            var mote = (MoteThrown)ThingMaker.MakeThing(LFDefOf.Mote_LFGlowAnimTest);
            mote.Scale = Rand.Range(1.2f, 2.5f) * size;
            mote.rotationRate = Rand.Range(-30f, 30f);
            var loc_X = (UnityEngine.Random.value - 0.5f);
            var loc_Y = (UnityEngine.Random.value * 0.5f - 0.5f);
            mote.exactPosition = loc + new Vector3(loc_X, 0f, loc_Y);
            mote.SetVelocity(Rand.Range(-20, 20), Rand.Range(0.10f, 0.30f));
            GenSpawn.Spawn(mote, loc.ToIntVec3(), map);
        }
    }
}
