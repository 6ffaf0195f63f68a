/*
 * Draws an alchemic battery building with a charge bar on top. While ticksToExplode is above 0 and
 * the building is spawned, it also draws a burning-wick overlay. The bar's fill fraction is read
 * from the building's CompPowerBattery, and ticksToExplode is the only state this class saves.
 */
using UnityEngine;
using Verse;
using Verse.Sound;
using RimWorld;

namespace LostForest
{
	[StaticConstructorOnStartup]
	public class Building_AlchemicBattery : Building
	{
		private int ticksToExplode;
		private static readonly Vector2 BarSize = new Vector2(1.3f, 0.4f);

		private static readonly Material BatteryBarFilledMat = SolidColorMaterials.SimpleSolidColorMaterial(new Color(0.3f, 0.8f, 0.95f), false);

		private static readonly Material BatteryBarUnfilledMat = SolidColorMaterials.SimpleSolidColorMaterial(new Color(0.05f, 0.05f, 0.08f), false);

		private const float MinEnergyToExplode = 500f;

		private const float EnergyToLoseWhenExplode = 400f;

		private const float ExplodeChancePerDamage = 0.05f;
		public override void ExposeData()
		{
			base.ExposeData();
			// Saved with 0 as the default, so a save without this key loads with no wick shown.
			Scribe_Values.Look<int>(ref this.ticksToExplode, "ticksToExplode", 0, false);
		}
		public override void Draw()
		{
			base.Draw();
			CompPowerBattery compPowerBattery = base.GetComp<CompPowerBattery>();
			GenDraw.FillableBarRequest r = default(GenDraw.FillableBarRequest);
			// The bar sits 0.1 above the building on Unity's up axis and is turned one step
			// clockwise from the building's rotation. Its fill is stored energy over capacity,
			// e.g. 250 of 1000 draws a quarter-full bar.
			r.center = this.DrawPos + Vector3.up * 0.1f;
			r.size = Building_AlchemicBattery.BarSize;
			r.fillPercent = compPowerBattery.StoredEnergy / compPowerBattery.Props.storedEnergyMax;
			r.filledMat = Building_AlchemicBattery.BatteryBarFilledMat;
			r.unfilledMat = Building_AlchemicBattery.BatteryBarUnfilledMat;
			r.margin = 0.15f;
			Rot4 rotation = base.Rotation;
			rotation.Rotate(RotationDirection.Clockwise);
			r.rotation = rotation;
			GenDraw.DrawFillableBar(r);
			if (this.ticksToExplode > 0 && this.Spawned)
			{
				base.Map.overlayDrawer.DrawOverlay(this, OverlayTypes.BurningWick);
			}
		}
		public override void Tick()
		{
			base.Tick();
		}
		public override void PostApplyDamage(DamageInfo dinfo, float totalDamageDealt)
		{
			base.PostApplyDamage(dinfo, totalDamageDealt);
		}
		private void StartWickSustainer()
		{
		}
	}
}
