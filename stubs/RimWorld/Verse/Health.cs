// Part of the plain stand-in for the game host so that the mod can run here: pawn health, hediffs and their comps.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using RimWorld;
using UnityEngine;

namespace Verse
{
	public class BodyPartRecord
	{
	}

	public class Pawn_HealthTracker
	{
		private Pawn pawn;
		public HediffSet hediffSet;
		public PawnCapacitiesHandler capacities;
		/// <summary>
		/// Downed and dead are plain flags here, set by callers; the game works both out from the
		/// pawn's hediffs and capacities.
		/// </summary>
		public bool Downed;
		private bool dead;

		public Pawn_HealthTracker(Pawn pawn)
		{
			this.pawn = pawn;
			hediffSet = new HediffSet(pawn);
			capacities = new PawnCapacitiesHandler(pawn);
		}

		public bool Dead => dead;

		public void SetDead() => dead = true;

		/// <summary>
		/// Adds the hediff, merged into one of the same def unless it is an injury.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void AddHediff(Hediff hediff, BodyPartRecord part = null, DamageInfo? dinfo = null, DamageWorker.DamageResult result = null)
		{
			if (part != null)
			{
				hediff.Part = part;
			}
			Hediff existing = hediff is Hediff_Injury ? null : hediffSet.GetFirstHediffOfDef(hediff.def);
			if (existing == null || !existing.TryMergeWith(hediff))
			{
				hediffSet.hediffs.Add(hediff);
			}
		}

		public Hediff AddHediff(HediffDef def, BodyPartRecord part = null, DamageInfo? dinfo = null, DamageWorker.DamageResult result = null)
		{
			Hediff hediff = HediffMaker.MakeHediff(def, pawn, part);
			AddHediff(hediff, part, dinfo, result);
			return hediff;
		}

		public void RemoveHediff(Hediff hediff)
		{
			if (hediffSet.hediffs.Remove(hediff))
			{
				hediff.PostRemoved();
			}
		}

		public bool HasHediffsNeedingTend(bool forAlert = false) => hediffSet.hediffs.Any(h => h.TendableNow());

		public bool HasHediffsNeedingTendByPlayer(bool forAlert = false) => (pawn.Faction == Faction.OfPlayer || pawn.IsPrisonerOfColony) && HasHediffsNeedingTend(forAlert);

		public void HealthTick()
		{
			foreach (Hediff hediff in hediffSet.hediffs.ToList())
			{
				hediff.Tick();
				if (hediff.ShouldRemove)
				{
					RemoveHediff(hediff);
				}
			}
		}
	}

	public class HediffSet
	{
		public Pawn pawn;
		public List<Hediff> hediffs = new List<Hediff>();

		public HediffSet(Pawn pawn)
		{
			this.pawn = pawn;
		}

		/// <summary>
		/// mustBeVisible is ignored here; the game skips hediffs that are not visible when it is
		/// true.
		/// </summary>
		public Hediff GetFirstHediffOfDef(HediffDef def, bool mustBeVisible = false) => hediffs.FirstOrDefault(h => h.def == def);

		public bool HasHediff(HediffDef def, bool mustBeVisible = false) => GetFirstHediffOfDef(def) != null;

		public float BleedRateTotal => hediffs.OfType<Hediff_Injury>().Sum(h => h.BleedRate);

		public bool HasTendedAndHealingInjury() => hediffs.OfType<Hediff_Injury>().Any(h => h.IsTended() && !h.IsPermanent());
	}

	/// <summary>
	/// Levels are 1 unless a level is set here; a dead pawn has none.
	/// </summary>
	public class PawnCapacitiesHandler
	{
		private Pawn pawn;
		public readonly Dictionary<PawnCapacityDef, float> levels = new Dictionary<PawnCapacityDef, float>();

		public PawnCapacitiesHandler(Pawn pawn)
		{
			this.pawn = pawn;
		}

		public float GetLevel(PawnCapacityDef capacity) => pawn.Dead ? 0f : levels.TryGetValue(capacity, out float level) ? level : 1f;

		public bool CapableOf(PawnCapacityDef capacity) => GetLevel(capacity) > 0f;
	}

	public class Hediff : IExposable
	{
		public HediffDef def;
		public Pawn pawn;
		public int ageTicks;
		protected float severityInt;
		private BodyPartRecord part;

		public BodyPartRecord Part
		{
			get => part;
			set => part = value;
		}

		public virtual float Severity
		{
			get => severityInt;
			// Only the upper bound is kept here, so severity can drop below zero; the game clamps
			// to minSeverity as well.
			set => severityInt = Mathf.Min(value, def.maxSeverity);
		}

		public virtual string Label => def.label;
		public virtual bool ShouldRemove => Severity <= 0f;

		public virtual bool TendableNow(bool ignoreTimer = false) => def.tendable && Severity > 0f && !this.IsTended();

		public virtual void Tended(float quality, int batchPosition = 0)
		{
		}

		public virtual void PostMake()
		{
		}

		public virtual void PostRemoved()
		{
		}

		public virtual void Tick() => ageTicks++;

		public virtual bool TryMergeWith(Hediff other)
		{
			if (other.def != def)
			{
				return false;
			}
			Severity += other.Severity;
			return true;
		}

		public virtual void ExposeData()
		{
			Scribe_Values.Look(ref severityInt, "severity");
			Scribe_Values.Look(ref ageTicks, "ageTicks");
		}
	}

	public class HediffWithComps : Hediff
	{
		public List<HediffComp> comps = new List<HediffComp>();

		public override bool ShouldRemove => base.ShouldRemove || comps.Any(c => c.CompShouldRemove);

		public override void PostMake()
		{
			foreach (HediffCompProperties props in def.comps ?? new List<HediffCompProperties>())
			{
				HediffComp comp = (HediffComp)Activator.CreateInstance(props.compClass);
				comp.props = props;
				comp.parent = this;
				comps.Add(comp);
			}
			comps.ForEach(c => c.CompPostMake());
		}

		public override void Tick()
		{
			base.Tick();
			float severityAdjustment = 0f;
			comps.ForEach(c => c.CompPostTick(ref severityAdjustment));
			if (severityAdjustment != 0f)
			{
				Severity += severityAdjustment;
			}
		}

		public override void Tended(float quality, int batchPosition = 0) => comps.ForEach(c => c.CompTended(quality, batchPosition));

		public override void PostRemoved() => comps.ForEach(c => c.CompPostPostRemoved());

		public override bool TryMergeWith(Hediff other)
		{
			if (!base.TryMergeWith(other))
			{
				return false;
			}
			comps.ForEach(c => c.CompPostMerged(other));
			return true;
		}

		public override void ExposeData()
		{
			base.ExposeData();
			comps.ForEach(c => c.CompExposeData());
		}
	}

	public class Hediff_Injury : HediffWithComps
	{
		public bool permanent;

		/// <summary>
		/// A fixed 1% of severity here, where the game takes the bleed rate from the injury's def
		/// and body part.
		/// </summary>
		public float BleedRate => this.IsTended() || permanent ? 0f : Severity * 0.01f;

		public override bool TendableNow(bool ignoreTimer = false) => !permanent && base.TendableNow(ignoreTimer);

		public void Heal(float amount)
		{
			Severity -= amount;
			if (Severity <= 0f)
			{
				pawn.health.RemoveHediff(this);
			}
		}
	}

	public class Hediff_MissingPart : HediffWithComps
	{
		public override bool ShouldRemove => false;
	}

	public class Hediff_Implant : HediffWithComps
	{
		public override bool ShouldRemove => false;
	}

	public class Hediff_AddedPart : Hediff_Implant
	{
	}

	public class HediffCompProperties
	{
		public Type compClass;
	}

	public class HediffComp
	{
		public HediffWithComps parent;
		public HediffCompProperties props;

		public Pawn Pawn => parent.pawn;

		public virtual bool CompShouldRemove => false;

		public virtual void CompPostMake()
		{
		}

		public virtual void CompPostTick(ref float severityAdjustment)
		{
		}

		public virtual void CompPostMerged(Hediff other)
		{
		}

		public virtual void CompPostPostRemoved()
		{
		}

		public virtual void CompTended(float quality, int batchPosition = 0)
		{
		}

		public virtual void CompExposeData()
		{
		}

		public virtual string CompDebugString() => null;
	}

	public class HediffCompProperties_TendDuration : HediffCompProperties
	{
		public bool tendAllAtOnce;
		public int tendDuration = -1;

		public HediffCompProperties_TendDuration()
		{
			compClass = typeof(HediffComp_TendDuration);
		}
	}

	/// <summary>
	/// A tend lasts tendDuration ticks, or until the hediff is gone when that is negative.
	/// </summary>
	public class HediffComp_TendDuration : HediffComp
	{
		public float tendQuality;
		public int tendTicksLeft = -1;

		private HediffCompProperties_TendDuration TProps => (HediffCompProperties_TendDuration)props;

		public bool IsTended => tendTicksLeft > 0;

		public override void CompTended(float quality, int batchPosition = 0)
		{
			tendQuality = quality;
			tendTicksLeft = TProps.tendDuration < 0 ? int.MaxValue : TProps.tendDuration;
		}

		public override void CompPostTick(ref float severityAdjustment)
		{
			if (tendTicksLeft > 0)
			{
				tendTicksLeft--;
			}
		}
	}

	public static class HediffMaker
	{
		public static Hediff MakeHediff(HediffDef def, Pawn pawn, BodyPartRecord partRecord = null)
		{
			Hediff hediff = (Hediff)Activator.CreateInstance(def.hediffClass);
			hediff.def = def;
			hediff.pawn = pawn;
			hediff.Part = partRecord;
			hediff.Severity = def.initialSeverity;
			hediff.PostMake();
			return hediff;
		}
	}

	public static class HediffUtility
	{
		public static T TryGetComp<T>(this Hediff hd) where T : HediffComp => (hd as HediffWithComps)?.comps.OfType<T>().FirstOrDefault();

		public static bool IsTended(this Hediff hd) => hd.TryGetComp<HediffComp_TendDuration>()?.IsTended ?? false;

		public static bool IsPermanent(this Hediff hd) => hd is Hediff_Injury injury && injury.permanent;
	}

	public static class TendUtility
	{
		/// <summary>
		/// Orders by severity alone, highest first; the game orders by each hediff's tend priority.
		/// </summary>
		public static void SortByTendPriority(List<Hediff> hediffs) => hediffs.Sort((a, b) => b.Severity.CompareTo(a.Severity));
	}
}
