// Part of the plain stand-in for the game host so that the mod can run here: things, comps, making, spawning and damage.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using RimWorld;
using UnityEngine;

namespace RimWorld
{
	public class Apparel : Verse.ThingWithComps
	{
	}
}

namespace Verse
{
	public enum DestroyMode
	{
		Vanish,
		KillFinalize
	}

	public enum WipeMode
	{
		Vanish
	}

	public interface IThingHolder
	{
	}

	public class ThingOwner : IEnumerable<Thing>
	{
		public IThingHolder Owner;
		private readonly List<Thing> innerList = new List<Thing>();

		public ThingOwner(IThingHolder owner)
		{
			Owner = owner;
		}

		/// <summary>
		/// This always accepts the item and never merges it into a stack already held; the game's
		/// ThingOwner can refuse an item, for example when it is full, and by default merges
		/// matching stacks.
		/// </summary>
		public bool TryAdd(Thing item)
		{
			if (item.Spawned)
			{
				item.DeSpawn();
			}
			item.holdingOwner = this;
			innerList.Add(item);
			return true;
		}

		public bool Remove(Thing item)
		{
			item.holdingOwner = null;
			return innerList.Remove(item);
		}

		public IEnumerator<Thing> GetEnumerator() => innerList.GetEnumerator();

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class Pawn_CarryTracker : IThingHolder
	{
		public ThingOwner innerContainer;

		public Pawn_CarryTracker()
		{
			innerContainer = new ThingOwner(this);
		}
	}

	public class Thing : IExposable, ILoadReferenceable
	{
		private static int nextID = 1;

		public ThingDef def;
		public int thingIDNumber = nextID++;
		public int stackCount = 1;
		public ThingOwner holdingOwner;
		public bool forbiddenInt;
		private IntVec3 positionInt = IntVec3.Invalid;
		private Rot4 rotationInt;
		private Map mapInt;
		private Faction factionInt;
		private int hitPointsInt = -1;
		private bool destroyed;
		private ThingDef stuffInt;
		private int spawnedTick;

		public IntVec3 Position
		{
			get => positionInt;
			set
			{
				if (Spawned)
				{
					mapInt.thingGrid.Deregister(this);
				}
				positionInt = value;
				if (Spawned)
				{
					mapInt.thingGrid.Register(this);
				}
			}
		}

		public Rot4 Rotation
		{
			get => rotationInt;
			set => rotationInt = value;
		}

		public Map Map => mapInt;
		public bool Spawned => mapInt != null;
		public bool Destroyed => destroyed;
		public Faction Faction => factionInt;
		public ThingDef Stuff => stuffInt;
		public IThingHolder ParentHolder => holdingOwner?.Owner;
		public int TicksSinceSpawn => Find.TickManager.TicksGame - spawnedTick;
		public float AmbientTemperature => GenTemperature.GetTemperatureForCell(Position, Map);
		public virtual Vector3 DrawPos => Position.ToVector3ShiftedWithAltitude(def.altitudeLayer);
		public Graphic Graphic => def.graphicData?.Graphic;

		public int HitPoints
		{
			get => hitPointsInt;
			set => hitPointsInt = value;
		}

		public int MaxHitPoints => Mathf.RoundToInt(this.GetStatValue(StatDefOf.MaxHitPoints));

		public virtual string Label => def.label;
		public virtual string LabelShort => Label;
		public string LabelCap => Label.CapitalizeFirst();
		public string LabelShortCap => LabelShort.CapitalizeFirst();

		public virtual void SetFaction(Faction newFaction, Pawn recruiter = null) => factionInt = newFaction;

		public void SetFactionDirect(Faction newFaction) => factionInt = newFaction;

		public void SetStuffDirect(ThingDef stuff) => stuffInt = stuff;

		public virtual void PostMake()
		{
			if (def.useHitPoints)
			{
				hitPointsInt = MaxHitPoints;
			}
		}

		public virtual void SpawnSetup(Map map, bool respawningAfterLoad)
		{
			mapInt = map;
			spawnedTick = Find.TickManager.TicksGame;
			map.thingGrid.Register(this);
			map.listerThings.Add(this);
		}

		public virtual void DeSpawn(DestroyMode mode = DestroyMode.Vanish)
		{
			mapInt.thingGrid.Deregister(this);
			mapInt.listerThings.Remove(this);
			Map map = mapInt;
			mapInt = null;
			PostDeSpawn(map);
		}

		protected virtual void PostDeSpawn(Map map)
		{
		}

		/// <summary>
		/// A second call returns silently here, while the game logs an error for destroying an
		/// already-destroyed thing; the game also takes the thing out of its holding owner, which
		/// this stub does not.
		/// </summary>
		public virtual void Destroy(DestroyMode mode = DestroyMode.Vanish)
		{
			if (destroyed)
			{
				return;
			}
			if (Spawned)
			{
				DeSpawn(mode);
			}
			destroyed = true;
		}

		public virtual void Kill(DamageInfo? dinfo = null, Hediff exactCulprit = null) => Destroy(DestroyMode.KillFinalize);

		public virtual void Tick()
		{
		}

		public virtual void TickRare()
		{
		}

		public virtual void Draw() => Graphic?.Draw(DrawPos, Rotation, this);

		/// <summary>
		/// Only hit points and stack count are saved and loaded; the game's Thing also saves its
		/// def, ID, position, rotation, faction, stuff and more.
		/// </summary>
		public virtual void ExposeData()
		{
			Scribe_Values.Look(ref hitPointsInt, "health", -1);
			Scribe_Values.Look(ref stackCount, "stackCount", 1);
		}

		public virtual IEnumerable<Gizmo> GetGizmos()
		{
			yield break;
		}

		public virtual ushort PathFindCostFor(Pawn p) => 0;

		public virtual ushort PathWalkCostFor(Pawn p) => 0;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public virtual void PreApplyDamage(ref DamageInfo dinfo, out bool absorbed)
		{
			absorbed = false;
		}

		public virtual void PostApplyDamage(DamageInfo dinfo, float totalDamageDealt)
		{
		}

		/// <summary>
		/// PreApplyDamage may absorb the hit; otherwise the damage worker applies it and PostApplyDamage follows.
		/// </summary>
		public DamageWorker.DamageResult TakeDamage(DamageInfo dinfo)
		{
			DamageWorker.DamageResult result = new DamageWorker.DamageResult();
			if (destroyed)
			{
				return result;
			}
			PreApplyDamage(ref dinfo, out bool absorbed);
			if (absorbed)
			{
				return result;
			}
			result = DamageWorker.Apply(dinfo, this);
			PostApplyDamage(dinfo, result.totalDamageDealt);
			return result;
		}

		public string GetUniqueLoadID() => "Thing_" + this;

		public override string ToString() => def.defName + thingIDNumber;
	}

	public class ThingWithComps : Thing
	{
		private List<ThingComp> comps = new List<ThingComp>();

		public List<ThingComp> AllComps => comps;

		public T GetComp<T>() where T : ThingComp
		{
			for (int i = 0; i < comps.Count; i++)
			{
				if (comps[i] is T t)
				{
					return t;
				}
			}
			return null;
		}

		public override void PostMake()
		{
			base.PostMake();
			InitializeComps();
		}

		public void InitializeComps()
		{
			foreach (CompProperties props in def.comps)
			{
				ThingComp comp = (ThingComp)Activator.CreateInstance(props.compClass);
				comp.parent = this;
				comps.Add(comp);
				comp.Initialize(props);
			}
		}

		public override void SpawnSetup(Map map, bool respawningAfterLoad)
		{
			base.SpawnSetup(map, respawningAfterLoad);
			comps.ToList().ForEach(c => c.PostSpawnSetup(respawningAfterLoad));
		}

		protected override void PostDeSpawn(Map map) => comps.ToList().ForEach(c => c.PostDeSpawn(map));

		public override void Tick() => comps.ToList().ForEach(c => c.CompTick());

		public override void TickRare() => comps.ToList().ForEach(c => c.CompTickRare());

		public override void Draw()
		{
			base.Draw();
			comps.ForEach(c => c.PostDraw());
		}

		public override void ExposeData()
		{
			base.ExposeData();
			comps.ForEach(c => c.PostExposeData());
		}

		public override IEnumerable<Gizmo> GetGizmos() => comps.SelectMany(c => c.CompGetGizmosExtra()).ToList();

		public string GetInspectString() => string.Join("\n", comps.Select(c => c.CompInspectStringExtra()).Where(s => !string.IsNullOrEmpty(s)));

		/// <summary>
		/// The options the float menu offers a selected pawn that right-clicks this thing.
		/// </summary>
		public IEnumerable<FloatMenuOption> GetFloatMenuOptions(Pawn selPawn) => comps.SelectMany(c => c.CompFloatMenuOptions(selPawn)).ToList();

		public void BroadcastCompSignal(string signal) => comps.ForEach(c => c.ReceiveCompSignal(signal));

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void PreApplyDamage(ref DamageInfo dinfo, out bool absorbed)
		{
			base.PreApplyDamage(ref dinfo, out absorbed);
			for (int i = 0; i < comps.Count && !absorbed; i++)
			{
				comps[i].PostPreApplyDamage(dinfo, out absorbed);
			}
		}

		public override void PostApplyDamage(DamageInfo dinfo, float totalDamageDealt)
		{
			base.PostApplyDamage(dinfo, totalDamageDealt);
			comps.ToList().ForEach(c => c.PostPostApplyDamage(dinfo, totalDamageDealt));
		}
	}

	public class CompProperties
	{
		public Type compClass = typeof(ThingComp);

		public virtual void DrawGhost(IntVec3 center, Rot4 rot, ThingDef thingDef, Color ghostCol, AltitudeLayer drawAltitude, Thing thing = null)
		{
		}
	}

	public class ThingComp
	{
		public ThingWithComps parent;
		public CompProperties props;

		public virtual void Initialize(CompProperties props) => this.props = props;

		public virtual void PostSpawnSetup(bool respawningAfterLoad)
		{
		}

		public virtual void PostDeSpawn(Map map)
		{
		}

		public virtual void PostExposeData()
		{
		}

		public virtual void CompTick()
		{
		}

		public virtual void CompTickRare()
		{
		}

		public virtual void PostDraw()
		{
		}

		public virtual IEnumerable<Gizmo> CompGetGizmosExtra()
		{
			yield break;
		}

		public virtual string CompInspectStringExtra() => null;

		public virtual IEnumerable<FloatMenuOption> CompFloatMenuOptions(Pawn selPawn)
		{
			yield break;
		}

		public virtual void PostPreApplyDamage(DamageInfo dinfo, out bool absorbed) => absorbed = false;

		public virtual void PostPostApplyDamage(DamageInfo dinfo, float totalDamageDealt)
		{
		}

		public virtual void ReceiveCompSignal(string signal)
		{
		}
	}

	public static class ThingCompUtility
	{
		public static T TryGetComp<T>(this Thing thing) where T : ThingComp => (thing as ThingWithComps)?.GetComp<T>();
	}

	public static class ThingMaker
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Thing MakeThing(ThingDef def, ThingDef stuff = null)
		{
			Thing thing = (Thing)Activator.CreateInstance(def.thingClass);
			thing.def = def;
			thing.SetStuffDirect(stuff);
			thing.PostMake();
			return thing;
		}
	}

	public static class GenSpawn
	{
		public static Thing Spawn(ThingDef def, IntVec3 loc, Map map, WipeMode wipeMode = WipeMode.Vanish) => Spawn(ThingMaker.MakeThing(def), loc, map, wipeMode);

		public static Thing Spawn(Thing newThing, IntVec3 loc, Map map, WipeMode wipeMode = WipeMode.Vanish) => Spawn(newThing, loc, map, Rot4.North, wipeMode);

		/// <summary>
		/// The one way things spawn: sets the cell and rotation and lets the thing set itself up on the map.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Thing Spawn(Thing newThing, IntVec3 loc, Map map, Rot4 rot, WipeMode wipeMode = WipeMode.Vanish, bool respawningAfterLoad = false)
		{
			// wipeMode is ignored, so nothing already in the target cell is cleared, unlike the
			// game, which can remove conflicting things there before spawning.
			newThing.holdingOwner?.Remove(newThing);
			if (newThing is Pawn pawn)
			{
				Find.WorldPawns?.RemovePawn(pawn);
			}
			newThing.Position = loc;
			newThing.Rotation = rot;
			newThing.SpawnSetup(map, respawningAfterLoad);
			return newThing;
		}
	}

	public struct DamageInfo
	{
		public enum SourceCategory
		{
			ThingOrUnknown
		}

		private DamageDef defInt;
		private float amountInt;
		private float angleInt;
		private Thing instigatorInt;
		private ThingDef weaponInt;
		private Thing intendedTargetInt;

		public DamageInfo(DamageDef def, float amount, float armorPenetration = 0f, float angle = -1f, Thing instigator = null, BodyPartRecord hitPart = null, ThingDef weapon = null, SourceCategory category = SourceCategory.ThingOrUnknown, Thing intendedTarget = null)
		{
			defInt = def;
			amountInt = amount;
			angleInt = angle;
			instigatorInt = instigator;
			weaponInt = weapon;
			intendedTargetInt = intendedTarget;
		}

		public DamageDef Def => defInt;
		public float Amount => amountInt;
		public float Angle => angleInt;
		public Thing Instigator => instigatorInt;
		public ThingDef Weapon => weaponInt;
		public Thing IntendedTarget => intendedTargetInt;

		public void SetAmount(float newAmount) => amountInt = newAmount;
	}

	public class DamageWorker
	{
		public class DamageResult
		{
			public float totalDamageDealt;
			public LogEntry log;

			public void AssociateWithLog(LogEntry log) => this.log = log;
		}

		/// <summary>
		/// A pawn gets an injury of the damage's hediff; a fire shrinks under extinguish damage; other things lose hit
		/// points (with the building and plant factors) and die at zero.
		/// </summary>
		public static DamageResult Apply(DamageInfo dinfo, Thing victim)
		{
			DamageResult result = new DamageResult();
			if (victim is Fire fire)
			{
				if (dinfo.Def == DamageDefOf.Extinguish)
				{
					fire.fireSize -= dinfo.Amount / 100f;
					result.totalDamageDealt = dinfo.Amount;
					if (fire.fireSize <= 0f)
					{
						fire.Destroy();
					}
				}
				return result;
			}
			if (victim is Pawn pawn)
			{
				// The injury is added with no body part chosen and no armor applied; the game's
				// damage workers pick a part and reduce damage by armor first.
				if (dinfo.Def.hediff != null && dinfo.Amount > 0f)
				{
					Hediff injury = HediffMaker.MakeHediff(dinfo.Def.hediff, pawn);
					injury.Severity = dinfo.Amount;
					pawn.health.AddHediff(injury, null, dinfo, result);
					result.totalDamageDealt = dinfo.Amount;
				}
				return result;
			}
			if (victim.def.useHitPoints)
			{
				float factor = victim.def.category == ThingCategory.Building ? dinfo.Def.buildingDamageFactor : victim.def.category == ThingCategory.Plant ? dinfo.Def.plantDamageFactor : 1f;
				int dealt = Math.Min(victim.HitPoints, Mathf.RoundToInt(dinfo.Amount * factor));
				victim.HitPoints -= dealt;
				result.totalDamageDealt = dealt;
				if (victim.HitPoints <= 0)
				{
					victim.Kill(dinfo);
				}
			}
			return result;
		}
	}

	public class Building : ThingWithComps
	{
		public CompPower PowerComp => GetComp<CompPower>();
	}

	public class Fire : Thing
	{
		public float fireSize = 1f;
		public Thing parent;
	}

	public class Blueprint_Build : ThingWithComps
	{
		public ThingDef thingToBuild;
	}

	public class Corpse : ThingWithComps
	{
		public Pawn InnerPawn;

		public override string Label => InnerPawn.LabelShort + " corpse";

		[MethodImpl(MethodImplOptions.NoInlining)]
		public IEnumerable<Thing> ButcherProducts(Pawn butcher, float efficiency)
		{
			List<Thing> products = new List<Thing>();
			ThingDef meat = InnerPawn.RaceProps.meatDef;
			if (meat != null)
			{
				Thing thing = ThingMaker.MakeThing(meat);
				thing.stackCount = Mathf.Max(1, Mathf.RoundToInt(InnerPawn.BodySize * 75f * efficiency));
				products.Add(thing);
			}
			return products;
		}
	}

	public enum ProjectileHitFlags
	{
		None = 0,
		IntendedTarget = 1
	}

	/// <summary>
	/// Flies one cell per tick toward its target and deals its damage on arrival.
	/// </summary>
	public class Projectile : ThingWithComps
	{
		public Thing launcher;
		public Vector3 origin;
		public LocalTargetInfo usedTarget;
		public LocalTargetInfo intendedTarget;
		public ProjectileHitFlags hitFlags;
		private int ticksToImpact;

		public Thing Launcher => launcher;

		public void Launch(Thing launcher, Vector3 origin, LocalTargetInfo usedTarget, LocalTargetInfo intendedTarget, ProjectileHitFlags hitFlags, Thing equipment = null)
		{
			this.launcher = launcher;
			this.origin = origin;
			this.usedTarget = usedTarget;
			this.intendedTarget = intendedTarget;
			this.hitFlags = hitFlags;
			ticksToImpact = Mathf.Max(1, Mathf.CeilToInt((usedTarget.Cell - Position).LengthHorizontal));
		}

		public override void Tick()
		{
			base.Tick();
			if (launcher != null && --ticksToImpact <= 0)
			{
				Thing hit = usedTarget.Thing;
				Destroy();
				hit?.TakeDamage(new DamageInfo(def.projectile.damageDef, def.projectile.damageAmountBase, 0f, -1f, launcher, null, null, DamageInfo.SourceCategory.ThingOrUnknown, intendedTarget.Thing));
			}
		}
	}

	public class Mote : Thing
	{
		public Vector3 exactPosition;
		public float exactRotation;
		public Vector3 exactScale = Vector3.one;
		public float rotationRate;
		public Color instanceColor = Color.white;

		public float Scale
		{
			set => exactScale = new Vector3(value, 1f, value);
		}

		public float AgeSecs => TicksSinceSpawn / 60f;
		public float Alpha => AgeSecs <= def.mote.solidTime ? 1f : Mathf.Clamp01(1f - (AgeSecs - def.mote.solidTime) / def.mote.fadeOutTime);
		public override Vector3 DrawPos => exactPosition;

		public override void SpawnSetup(Map map, bool respawningAfterLoad)
		{
			base.SpawnSetup(map, respawningAfterLoad);
			map.moteCounter.Notify_MoteSpawned();
		}

		protected override void PostDeSpawn(Map map) => map.moteCounter.Notify_MoteDespawned();

		public override void Tick()
		{
			exactRotation += rotationRate / 60f;
			if (Alpha <= 0f)
			{
				Destroy();
			}
		}
	}

	public class MoteThrown : Mote
	{
		private Vector3 velocity;

		public void SetVelocity(float angle, float speed)
		{
			float rad = angle * Mathf.Deg2Rad;
			velocity = new Vector3((float)Math.Sin(rad), 0f, (float)Math.Cos(rad)) * speed;
		}

		public override void Tick()
		{
			exactPosition += velocity * (1f / 60f);
			base.Tick();
		}
	}

	public class MoteText : Mote
	{
		public string text;
	}
}
