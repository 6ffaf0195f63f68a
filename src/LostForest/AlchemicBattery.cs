/*
 * Models a battery as a RimWorld power comp. CompProperties_LFAlcemicBattery holds the capacity
 * and efficiency defaults and binds the comp class, and CompPowerLFAlchemicBattery keeps a single
 * storedEnergy figure. AddEnergy raises that figure after efficiency losses and DrawPower lowers
 * it. Loading, the breakdown signal, the inspect text and the dev gizmos all read or write the
 * same field, and its writers cap it at storedEnergyMax and floor it at zero.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Verse;
using Verse.Sound;
using RimWorld;
using LostForest;

namespace LostForest
{
	public class CompProperties_LFAlcemicBattery : CompProperties_Power
    {
		public float storedEnergyMax;
		public float efficiency;

		public CompProperties_LFAlcemicBattery()
		{
			this.storedEnergyMax = 1000f;
			this.efficiency = 0.5f;
			this.compClass = typeof(CompPowerLFAlchemicBattery);
		}
	}
	public class CompPowerLFAlchemicBattery : CompPower
	{
		private float storedEnergy;
		private const float SelfDischargingWatts = 0f;
		/// <summary>
		/// Input still needed to fill up, grossed up for losses. With max 1000, stored 600 and
		/// efficiency 0.5 it is (1000 - 600) / 0.5 = 800, which AddEnergy turns back into 400
		/// stored. A broken-down parent accepts nothing.
		/// </summary>
		public float AmountCanAccept
		{
			get
			{
				if (this.parent.IsBrokenDown())
				{
					return 0f;
				}
				CompProperties_LFAlcemicBattery props = this.Props;
				return (props.storedEnergyMax - this.storedEnergy) / props.efficiency;
			}
		}
		public float StoredEnergy
		{
			get
			{
				return this.storedEnergy;
			}
		}
		public float StoredEnergyPct
		{
			get
			{
				return this.storedEnergy / this.Props.storedEnergyMax;
			}
		}
		public new CompProperties_LFAlcemicBattery Props
		{
			get
			{
				return (CompProperties_LFAlcemicBattery)this.props;
			}
		}
		public override void PostExposeData()
		{
			base.PostExposeData();
			// Saved under the key "storedPower". A loaded value above the current capacity is cut
			// back to it, so a smaller storedEnergyMax cannot leave the battery overfull.
			Scribe_Values.Look<float>(ref this.storedEnergy, "storedPower", 0f, false);
			CompProperties_LFAlcemicBattery props = this.Props;
			if (storedEnergy > props.storedEnergyMax)
			{
				storedEnergy = props.storedEnergyMax;
			}
		}
		public override void CompTick()
		{
			base.CompTick();
			// 0 times the per-tick factor is 0, so Min yields 0 and no energy leaves on a tick.
			this.DrawPower(Mathf.Min(0f * CompPower.WattsToWattDaysPerTick, this.storedEnergy));
		}
		public void AddEnergy(float amount)
		{
			if (amount < 0f)
			{
				Log.Error("Cannot add negative energy " + amount, false);
				return;
			}
			// Clamping before the efficiency step makes the stored result land at storedEnergyMax
			// at most. A broken-down battery clamps every amount to 0.
			if (amount > this.AmountCanAccept)
			{
				amount = this.AmountCanAccept;
			}
			amount *= this.Props.efficiency;
			this.storedEnergy += amount;
		}
		public void DrawPower(float amount)
		{
			this.storedEnergy -= amount;
			if (this.storedEnergy < 0f)
			{
				Log.Error("Drawing power we don't have from " + this.parent, false);
				this.storedEnergy = 0f;
			}
		}
		public void SetStoredEnergyPct(float pct)
		{
			// Out-of-range fractions are clamped, so 1.5 fills to storedEnergyMax and -0.2 empties
			// it.
			pct = Mathf.Clamp01(pct);
			this.storedEnergy = this.Props.storedEnergyMax * pct;
		}
		public override void ReceiveCompSignal(string signal)
		{
			if (signal == "Breakdown")
			{
				this.DrawPower(this.StoredEnergy);
			}
		}
		public override string CompInspectStringExtra()
		{
			CompProperties_LFAlcemicBattery props = this.Props;
			string text = ("PowerBatteryStored".Translate() + ": " + this.storedEnergy.ToString("F0") + " / " + props.storedEnergyMax.ToString("F0") + " Wd");
			text = text + "\n" + "PowerBatteryEfficiency".Translate() + ": " + (props.efficiency * 100f).ToString("F0") + "%";
			if (storedEnergy > 0f)
			{
				text = text + "\n" + ("SelfDischarging".Translate() + ": " + 0f.ToString("F0") + " W");
			}
			return text + "\n" + base.CompInspectStringExtra();
		}
		public override IEnumerable<Gizmo> CompGetGizmosExtra()
		{
			foreach (Gizmo c in base.CompGetGizmosExtra())
			{
				yield return c;
			}
			if (Prefs.DevMode)
			{
				Command_Action command_Action = new Command_Action();
				command_Action.defaultLabel = "DEBUG: Fill";
				command_Action.action = delegate
				{
					this.SetStoredEnergyPct(1f);
				};
				yield return command_Action;
				Command_Action command_Action2 = new Command_Action();
				command_Action2.defaultLabel = "DEBUG: Empty";
				command_Action2.action = delegate
				{
					this.SetStoredEnergyPct(0f);
				};
				yield return command_Action2;
			}
			yield break;
		}
	}
}
