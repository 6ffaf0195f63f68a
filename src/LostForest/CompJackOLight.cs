/*
 * Draws an animated fire over its parent every frame unless the parent has a refuelable comp that
 * is out of fuel; the properties class both installs the comp and draws the same fire as the
 * placement ghost.
 */
using Verse;
using RimWorld;
using UnityEngine;

namespace LostForest
{
	public class CompProperties_JackOLight : CompProperties
	{ 
		public CompProperties_JackOLight()
		{
			this.compClass = typeof(CompJackOLight);
		}

		/// <summary>
		/// The ghost is the shared fire graphic tinted with ghostCol, drawn at the given altitude
		/// layer rather than on a spawned thing.
		/// </summary>
		public override void DrawGhost(IntVec3 center, Rot4 rot, ThingDef thingDef, Color ghostCol, AltitudeLayer drawAltitude, Thing thing = null)
		{
			Graphic ghostGraphic = GhostUtility.GhostGraphicFor(CompJackOLight.FireGraphic, thingDef, ghostCol);
			ghostGraphic.DrawFromDef(center.ToVector3ShiftedWithAltitude(drawAltitude), rot, thingDef, 0f);
			return;
		}

		public Vector3 offset;

		public float fireSize = 1f;
	}

	[StaticConstructorOnStartup]
	public class CompJackOLight : ThingComp
	{
		public new CompProperties_JackOLight Props
		{
			get
			{
				return (CompProperties_JackOLight)this.props;
			}
		}

		public override void PostDraw()
		{
			base.PostDraw();
			// With no refuelable comp the fire always shows; that comp is looked up only in
			// PostSpawnSetup.
			if (this.refuelableComp != null && !this.refuelableComp.HasFuel)
			{
				return;
			}
			Vector3 drawPos = this.parent.DrawPos;
			// Raises the draw height slightly so the fire renders above the parent's own graphic.
			drawPos.y += 0.046875f;
			CompJackOLight.FireGraphic.Draw(drawPos, Rot4.North, this.parent);
		}

		public override void PostSpawnSetup(bool respawningAfterLoad)
		{
			base.PostSpawnSetup(respawningAfterLoad);
			this.refuelableComp = this.parent.GetComp<CompRefuelable>();
		}

		/// <summary>
		/// One static graphic is shared by every lantern, so all their fires animate in step; it is
		/// built at startup and changes frame every 30 ticks.
		/// </summary>
		public static readonly Graphic FireGraphic = GraphicDatabase.Get<Graphic_LFLoopAnimationSlow>("Things/Special/Jack_o_Lantern", ShaderDatabase.TransparentPostLight, Vector2.one, Color.white);

		protected CompRefuelable refuelableComp;
	}
}
