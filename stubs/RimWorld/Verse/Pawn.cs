// Part of the plain stand-in for the game host so that the mod can run here: pawns and their trackers.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using RimWorld;
using UnityEngine;
using Verse.AI;

namespace Verse
{
	public class Pawn : ThingWithComps, IAttackTarget, IAttackTargetSearcher
	{
		public PawnKindDef kindDef;
		public Pawn_HealthTracker health;
		public Pawn_JobTracker jobs;
		public Pawn_StanceTracker stances;
		public Pawn_MindState mindState;
		public Pawn_NeedsTracker needs;
		public Pawn_StoryTracker story;
		public Pawn_RecordsTracker records;
		public Pawn_SkillTracker skills;
		public Pawn_RelationsTracker relations;
		public Pawn_GuestTracker guest;
		public Pawn_AgeTracker ageTracker;
		public Pawn_DrawTracker drawer;
		public Pawn_PathFollower pather;
		public Pawn_ApparelTracker apparel;
		public Pawn_CarryTracker carryTracker = new Pawn_CarryTracker();

		public RaceProperties RaceProps => def.race;
		public Pawn_DrawTracker Drawer => drawer;
		public Job CurJob => jobs?.curJob;
		public JobDef CurJobDef => CurJob?.def;
		public bool Dead => health.Dead;
		public bool Downed => health.Downed;
		public bool InMentalState => mindState.mentalStateHandler.InMentalState;
		public bool InAggroMentalState => InMentalState && mindState.mentalStateHandler.CurStateDef.IsAggro;
		public bool IsPrisoner => guest != null && guest.IsPrisoner;
		public bool IsPrisonerOfColony => IsPrisoner && HostFaction != null && HostFaction.IsPlayer;
		public bool IsColonist => Faction != null && Faction.IsPlayer && RaceProps.Humanlike && !IsPrisoner;
		public Faction HostFaction => guest?.HostFaction;
		public string KindLabel => kindDef.label;
		public override string Label => kindDef?.label ?? def.label;
		public LocalTargetInfo TargetCurrentlyAimingAt => stances.curStance is Stance_Busy busy ? busy.focusTarg : LocalTargetInfo.Invalid;
		public LocalTargetInfo LastAttackedTarget => mindState.lastAttackedTarget;
		public Thing Thing => this;

		/// <summary>
		/// Declared here, so that MassUtility.Capacity reads it as Pawn.get_BodySize.
		/// </summary>
		public float BodySize => RaceProps.baseBodySize;

		public override void PostMake()
		{
			health = new Pawn_HealthTracker(this);
			jobs = new Pawn_JobTracker(this);
			stances = new Pawn_StanceTracker(this);
			mindState = new Pawn_MindState(this);
			needs = new Pawn_NeedsTracker(this);
			records = new Pawn_RecordsTracker();
			relations = new Pawn_RelationsTracker(this);
			ageTracker = new Pawn_AgeTracker();
			drawer = new Pawn_DrawTracker(this);
			pather = new Pawn_PathFollower(this);
			if (RaceProps.Humanlike)
			{
				story = new Pawn_StoryTracker();
				skills = new Pawn_SkillTracker();
				apparel = new Pawn_ApparelTracker();
			}
			base.PostMake();
		}

		public override void Tick()
		{
			if (Dead)
			{
				return;
			}
			// Only the pather, stances, jobs and health are ticked here. The game's Pawn also
			// ticks its needs, its mind state and its other trackers.
			pather.PatherTick();
			stances.StanceTrackerTick();
			jobs.JobTrackerTick();
			health.HealthTick();
			base.Tick();
		}

		/// <summary>
		/// Joining its host's faction ends a pawn's stay as a guest or prisoner.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void SetFaction(Faction newFaction, Pawn recruiter = null)
		{
			base.SetFaction(newFaction, recruiter);
			if (guest != null && newFaction == guest.HostFaction)
			{
				guest = null;
			}
		}

		/// <summary>
		/// A pawn shows the gizmos of what it wears; its comps' gizmos are not its own.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override IEnumerable<Gizmo> GetGizmos() => (apparel?.WornApparel ?? new List<Apparel>()).SelectMany(a => a.GetGizmos()).ToList();

		/// <summary>
		/// The base call lets the comps absorb the hit; a dead pawn takes no more damage.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void PreApplyDamage(ref DamageInfo dinfo, out bool absorbed)
		{
			base.PreApplyDamage(ref dinfo, out absorbed);
			if (Dead)
			{
				absorbed = true;
			}
		}

		public override void PostApplyDamage(DamageInfo dinfo, float totalDamageDealt)
		{
			stances.stunner.Notify_DamageApplied(dinfo);
			base.PostApplyDamage(dinfo, totalDamageDealt);
		}

		public override void Draw()
		{
			drawer.renderer.RenderPawnAt(DrawPos);
			AllComps.ForEach(c => c.PostDraw());
		}

		/// <summary>
		/// The pawn dies: it leaves the map and its corpse takes its place.
		/// </summary>
		public override void Kill(DamageInfo? dinfo = null, Hediff exactCulprit = null)
		{
			if (Dead)
			{
				return;
			}
			health.SetDead();
			jobs.StopAll();
			Map map = Map;
			IntVec3 pos = Position;
			if (Spawned)
			{
				DeSpawn(DestroyMode.KillFinalize);
				Corpse corpse = (Corpse)ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamed("Corpse"));
				corpse.InnerPawn = this;
				GenSpawn.Spawn(corpse, pos, map);
			}
		}

		public override void DeSpawn(DestroyMode mode = DestroyMode.Vanish)
		{
			jobs.StopAll();
			pather.StopDead();
			Map.reservationManager.ReleaseAllClaimedBy(this);
			base.DeSpawn(mode);
		}
	}

	public class Pawn_AgeTracker
	{
	}

	public class Pawn_GuestTracker
	{
		public Faction HostFaction;
		public bool IsPrisoner;
		public bool Released;
		public bool ShouldWaitInsteadOfEscaping;
	}

	public class Pawn_RecordsTracker
	{
		private readonly Dictionary<RecordDef, float> records = new Dictionary<RecordDef, float>();

		public void Increment(RecordDef def) => records[def] = GetValue(def) + 1f;

		public float GetValue(RecordDef def) => records.TryGetValue(def, out float v) ? v : 0f;
	}

	public class Pawn_SkillTracker
	{
		public readonly Dictionary<SkillDef, float> xp = new Dictionary<SkillDef, float>();

		/// <summary>
		/// The xp is added unchanged and direct is ignored here. The game scales learned xp by
		/// learning factors unless direct is set.
		/// </summary>
		public void Learn(SkillDef sDef, float xp, bool direct = false) => this.xp[sDef] = (this.xp.TryGetValue(sDef, out float v) ? v : 0f) + xp;
	}

	public class Pawn_ApparelTracker
	{
		public readonly List<Apparel> WornApparel = new List<Apparel>();

		/// <summary>
		/// This stub always appends. The game's Wear first removes worn apparel that conflicts with
		/// the new piece.
		/// </summary>
		public void Wear(Apparel newApparel) => WornApparel.Add(newApparel);
	}

	public class Pawn_StanceTracker
	{
		public Pawn pawn;
		public Stance curStance = new Stance_Mobile();
		public StunHandler stunner;

		public Pawn_StanceTracker(Pawn pawn)
		{
			this.pawn = pawn;
			stunner = new StunHandler(pawn);
		}

		public bool FullBodyBusy => stunner.Stunned || curStance.StanceBusy;

		public void SetStance(Stance newStance)
		{
			newStance.stanceTracker = this;
			curStance = newStance;
		}

		public void StanceTrackerTick()
		{
			stunner.StunHandlerTick();
			curStance.StanceTick();
		}
	}

	public abstract class Stance
	{
		public Pawn_StanceTracker stanceTracker;

		public virtual bool StanceBusy => false;

		public virtual void StanceTick()
		{
		}
	}

	public class Stance_Mobile : Stance
	{
	}

	public abstract class Stance_Busy : Stance
	{
		public int ticksLeft;
		public LocalTargetInfo focusTarg;
		public Verb verb;

		protected Stance_Busy(int ticks, LocalTargetInfo focusTarg, Verb verb)
		{
			ticksLeft = ticks;
			this.focusTarg = focusTarg;
			this.verb = verb;
		}

		public override bool StanceBusy => true;

		public override void StanceTick()
		{
			if (--ticksLeft <= 0)
			{
				stanceTracker.SetStance(new Stance_Mobile());
			}
		}
	}

	public class Stance_Cooldown : Stance_Busy
	{
		public Stance_Cooldown(int ticks, LocalTargetInfo focusTarg, Verb verb) : base(ticks, focusTarg, verb)
		{
		}
	}

	/// <summary>
	/// Stun damage stuns its parent for 30 ticks per point.
	/// </summary>
	public class StunHandler
	{
		public Thing parent;
		private int stunTicksLeft;

		public StunHandler(Thing parent)
		{
			this.parent = parent;
		}

		public bool Stunned => stunTicksLeft > 0;

		public void StunFor(int ticks, Thing instigator) => stunTicksLeft = Mathf.Max(stunTicksLeft, ticks);

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Notify_DamageApplied(DamageInfo dinfo)
		{
			if (dinfo.Def == DamageDefOf.Stun)
			{
				StunFor(Mathf.RoundToInt(dinfo.Amount * 30f), dinfo.Instigator);
			}
		}

		public void StunHandlerTick()
		{
			if (stunTicksLeft > 0)
			{
				stunTicksLeft--;
			}
		}
	}

	public class Pawn_DrawTracker
	{
		public PawnRenderer renderer;
		public Thing lastMeleeAttackTarget;

		public Pawn_DrawTracker(Pawn pawn)
		{
			renderer = new PawnRenderer(pawn);
		}

		public void Notify_MeleeAttackOn(Thing Target) => lastMeleeAttackTarget = Target;
	}

	public enum RotDrawMode
	{
		Fresh
	}

	public class ApparelGraphicRecord
	{
		public Apparel sourceApparel;
		public Graphic graphic;
	}

	public class PawnGraphicSet
	{
		public Pawn pawn;
		public Graphic nakedGraphic;
		public Graphic headGraphic;
		public List<ApparelGraphicRecord> apparelGraphics = new List<ApparelGraphicRecord>();

		public PawnGraphicSet(Pawn pawn)
		{
			this.pawn = pawn;
		}

		public bool AllResolved => nakedGraphic != null;

		public void ResolveAllGraphics()
		{
			nakedGraphic = pawn.def.graphicData?.Graphic ?? BaseContent.BadGraphic;
			headGraphic = nakedGraphic;
			apparelGraphics = (pawn.apparel?.WornApparel ?? new List<Apparel>()).Select(a => new ApparelGraphicRecord { sourceApparel = a, graphic = a.Graphic ?? BaseContent.BadGraphic }).ToList();
		}
	}

	/// <summary>
	/// Draws the body (when asked), the apparel and the head at rootLoc, turned by angle; each ends in Graphics.DrawMesh.
	/// </summary>
	public class PawnRenderer
	{
		private Pawn pawn;
		public PawnGraphicSet graphics;

		public PawnRenderer(Pawn pawn)
		{
			this.pawn = pawn;
			graphics = new PawnGraphicSet(pawn);
		}

		/// <summary>
		/// The rotation is ignored here, so the head sits at the same offset for every facing. The
		/// game's head offset depends on the facing.
		/// </summary>
		public Vector3 BaseHeadOffsetAt(Rot4 rotation) => new Vector3(0f, 0f, 0.34f * pawn.BodySize);

		public void RenderPawnAt(Vector3 drawLoc) => RenderPawnInternal(drawLoc, 0f, true, pawn.Rotation, pawn.Rotation, RotDrawMode.Fresh, false, false, false);

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RenderPawnInternal(Vector3 rootLoc, float angle, bool renderBody, Rot4 bodyFacing, Rot4 headFacing, RotDrawMode bodyDrawType, bool portrait, bool headStump, bool invisible)
		{
			if (!graphics.AllResolved)
			{
				graphics.ResolveAllGraphics();
			}
			if (invisible)
			{
				return;
			}
			Quaternion quat = Quaternion.AngleAxis(angle, Vector3.up);
			if (renderBody)
			{
				Graphics.DrawMesh(MeshPool.plane10, Matrix4x4.TRS(rootLoc, quat, Vector3.one), graphics.nakedGraphic.MatSingle, 0);
				foreach (ApparelGraphicRecord record in graphics.apparelGraphics)
				{
					Graphics.DrawMesh(MeshPool.plane10, Matrix4x4.TRS(rootLoc, quat, Vector3.one), record.graphic.MatSingle, 0);
				}
			}
			if (!headStump)
			{
				Graphics.DrawMesh(MeshPool.plane10, Matrix4x4.TRS(rootLoc + BaseHeadOffsetAt(headFacing), quat, Vector3.one), graphics.headGraphic.MatSingle, 0);
			}
		}
	}
}
