/*
 * Heats or cools the room around the building every rare tick without power, using the
 * CompNonPowerTempControl cached at spawn. Its props say whether the device is a heater and how
 * much energy it moves, and its targetTemperature is the goal. After each change the building
 * writes operatingAtHighPower back to the comp, and the overlay graphics read that flag to decide
 * whether to animate. Draw adds the heater or cooler overlay on top.
 */
using System.Collections.Generic;
using Verse;
using RimWorld;
using UnityEngine;

namespace LostForest
{
	//自种暖气与空调

	//暖炉-电暖气
	[StaticConstructorOnStartup]
	public class Building_NonPowerTempControl : Building
	{
		private const float EfficiencyFalloffSpan = 100f;

		private const float EfficiencyLossPerDegreeDifference = 0.0076923077f;

		public static readonly Graphic CoolerOverlay = GraphicDatabase.Get<Graphic_OverlayEntropyReductionCooler>("Things/Special/Overlay_EntropyReductionCooler", ShaderDatabase.Transparent, Vector2.one, Color.white);

		public static readonly Graphic HeaterOverlay = GraphicDatabase.Get<Graphic_OverlayEltguelmHeater>("Things/Special/Overlay_EltguelmHeater", ShaderDatabase.Transparent, Vector2.one, Color.white);

		public CompNonPowerTempControl compNonPowerTempControl;

		public override void SpawnSetup(Map map, bool respawningAfterLoad)
		{
			base.SpawnSetup(map, respawningAfterLoad);
			// Cached once here; TickRare and Draw use it without a null check, so the def must
			// carry this comp.
			this.compNonPowerTempControl = base.GetComp<CompNonPowerTempControl>();
		}

		public override void TickRare()
		{
			if (compNonPowerTempControl.Props.IsHeater)
            {
				float t = base.AmbientTemperature;
				float efficiency;
				// Heater efficiency is 1 below 20 degrees, 0 above 120 and linear between, so an
				// ambient 70 degrees gives 0.5.
				if (t < 20f)
				{
					efficiency = 1f;
				}
				else if (t > 120f)
				{
					efficiency = 0f;
				}
				else
				{
					efficiency = Mathf.InverseLerp(120f, 20f, t);
				}
				// With the default 12 energy and efficiency 0.5, this is 12 x 0.5 x 4.1666665 = 25
				// energy for this rare tick.
				float energy = compNonPowerTempControl.Props.energyPerSecond * efficiency * 4.1666665f;
				float tempChange = GenTemperature.ControlTemperatureTempChange(base.Position, base.Map, energy, compNonPowerTempControl.targetTemperature);
				// Any change that is not about zero is applied to the whole room group and marks
				// the device as working; no change leaves it idle.
				bool working = !Mathf.Approximately(tempChange, 0f);
				if (working)
				{
					this.GetRoomGroup().Temperature += tempChange;
				}
				compNonPowerTempControl.operatingAtHighPower = working;
			}
			else
            {
				bool working = false;
				float t = base.AmbientTemperature;
				float coldness;
				// Cooler efficiency runs from 1 at 20 degrees or warmer down to about 0.23 at -80
				// or colder. coldness rises from 0 to 1 and is scaled by 0.7692308 before being
				// subtracted; at -30 degrees coldness is 0.5 and efficiency is about 0.615.
				if (t < -80f)
				{
					coldness = 1f;
				}
				else if (t > 20f)
				{
					coldness = 0f;
				}
				else
				{
					coldness = Mathf.InverseLerp(20f, -80f, t);
				}
				float efficiency = 1f - coldness * 0.7692308f;
				if (efficiency < 0f)
				{
					efficiency = 0f;
				}
				float energy = compNonPowerTempControl.Props.energyPerSecond * efficiency * 4.1666665f;
				float tempChange = GenTemperature.ControlTemperatureTempChange(base.Position, base.Map, energy, compNonPowerTempControl.targetTemperature);
				working = !Mathf.Approximately(tempChange, 0f);
				if (working)
				{
					this.GetRoomGroup().Temperature += tempChange;
				}
				compNonPowerTempControl.operatingAtHighPower = working;
			}
		}

		public override void Draw()
		{
			base.Draw();
			if (compNonPowerTempControl.Props.IsHeater)
            {
				Vector3 drawPos = this.DrawPos;
				// Lifts the overlay 0.01 above the building so it draws on top.
				drawPos.y += 0.01f;
				Building_NonPowerTempControl.HeaterOverlay.Draw(drawPos, Rot4.North, this);
			}
            else
            {
				Vector3 drawPos = this.DrawPos;
				drawPos.y += 0.01f;
				Building_NonPowerTempControl.CoolerOverlay.Draw(drawPos, Rot4.North, this);
			}
		}
	}

	/// <summary>
	/// Holds the target temperature, set from the props when first spawned and saved, and whether the building is
	/// working now, which the building writes each rare tick.
	/// </summary>
	public class CompNonPowerTempControl : ThingComp
	{
		public float targetTemperature;

		public bool operatingAtHighPower;

		public CompProperties_NonPowerTempControl Props
		{
			get
			{
				return (CompProperties_NonPowerTempControl)this.props;
			}
		}

		public override void PostSpawnSetup(bool respawningAfterLoad)
		{
			base.PostSpawnSetup(respawningAfterLoad);
			if (!respawningAfterLoad)
			{
				this.targetTemperature = this.Props.defaultTargetTemperature;
			}
		}

		public override void PostExposeData()
		{
			base.PostExposeData();
			Scribe_Values.Look<float>(ref this.targetTemperature, "targetTemperature", 0f, false);
		}

		/// <summary>
		/// Commands that lower and raise the target by one degree, within the props' min and max.
		/// </summary>
		public override IEnumerable<Gizmo> CompGetGizmosExtra()
		{
			foreach (Gizmo item in base.CompGetGizmosExtra())
			{
				yield return item;
			}
			Command_Action lower = new Command_Action();
			lower.defaultLabel = "txt_LFTempLower".Translate();
			lower.icon = CommonTex.tempLower;
			lower.action = delegate
			{
				this.OffsetTargetTemperature(-1f);
			};
			yield return lower;
			Command_Action raise = new Command_Action();
			raise.defaultLabel = "txt_LFTempRaise".Translate();
			raise.icon = CommonTex.tempRaise;
			raise.action = delegate
			{
				this.OffsetTargetTemperature(1f);
			};
			yield return raise;
		}

		private void OffsetTargetTemperature(float offset)
		{
			this.targetTemperature = Mathf.Clamp(this.targetTemperature + offset, this.Props.minTargetTemperature, this.Props.maxTargetTemperature);
		}

		public override string CompInspectStringExtra()
		{
			return "txt_LFTargetTemperature".Translate(this.targetTemperature.ToString("F0"));
		}
	}

	/// <summary>
	/// Def-side settings: a device is a cooler unless IsHeater is set, moves 12 energy per second
	/// by default (a cooler's def gives a negative amount), and has a default target of 21 degrees.
	/// </summary>
	public class CompProperties_NonPowerTempControl : CompProperties
	{ 
		public CompProperties_NonPowerTempControl()
		{
			this.compClass = typeof(CompNonPowerTempControl);
		}

		public bool IsHeater = false;

		public float energyPerSecond = 12f;

		public float defaultTargetTemperature = 21f;

		public float minTargetTemperature = -50f;

		public float maxTargetTemperature = 50f;
	}
}
