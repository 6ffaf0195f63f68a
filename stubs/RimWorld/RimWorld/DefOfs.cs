// Part of the plain stand-in for the game host so that the mod can run here: the game's DefOf classes, bound from Core's defs.
using Verse;

namespace RimWorld
{
	/// <summary>
	/// This stub binds only the fields listed in each class, while RimWorld's ThingDefOf and the
	/// other DefOf classes declare many more.
	/// </summary>
	[DefOf]
	public static class ThingDefOf
	{
		public static ThingDef PowerConduit;
		public static ThingDef SolarGenerator;
		public static ThingDef WindTurbine;
		public static ThingDef GeothermalGenerator;
		public static ThingDef WatermillGenerator;
		public static ThingDef Fire;
		public static ThingDef Mote_Smoke;
		public static ThingDef Mote_ColonistFleeing;
		public static ThingDef Mote_Text;
	}

	[DefOf]
	public static class HediffDefOf
	{
		public static HediffDef Anesthetic;
		public static HediffDef BloodLoss;
		public static HediffDef Malnutrition;
		public static HediffDef Bite;
		public static HediffDef Bruise;
		public static HediffDef Burn;
		public static HediffDef Cut;
		public static HediffDef Gunshot;
		public static HediffDef Misc;
		public static HediffDef Scratch;
		public static HediffDef Shredded;
		public static HediffDef Stab;
		public static HediffDef SurgicalCut;
		public static HediffDef ToxicBuildup;
		public static HediffDef Hypothermia;
		public static HediffDef Heatstroke;
	}

	[DefOf]
	public static class JobDefOf
	{
		public static JobDef LayDown;
		public static JobDef AttackMelee;
		public static JobDef Wait;
		public static JobDef Wait_MaintainPosture;
	}

	[DefOf]
	public static class PawnRelationDefOf
	{
		public static PawnRelationDef Bond;
	}

	[DefOf]
	public static class MessageTypeDefOf
	{
		public static MessageTypeDef NegativeEvent;
		public static MessageTypeDef NeutralEvent;
		public static MessageTypeDef PositiveEvent;
	}

	[DefOf]
	public static class LetterDefOf
	{
		public static LetterDef NegativeEvent;
		public static LetterDef PositiveEvent;
	}

	[DefOf]
	public static class DamageDefOf
	{
		public static DamageDef Stab;
		public static DamageDef Extinguish;
		public static DamageDef Stun;
	}

	[DefOf]
	public static class StatDefOf
	{
		public static StatDef MaxHitPoints;
		public static StatDef Comfort;
		public static StatDef ComfyTemperatureMin;
		public static StatDef ComfyTemperatureMax;
		public static StatDef MedicalTendQualityOffset;
		public static StatDef TrapSpringChance;
		public static StatDef PawnTrapSpringChance;
		public static StatDef TrapMeleeDamage;
		public static StatDef MiningSpeed;
	}

	[DefOf]
	public static class RulePackDefOf
	{
		public static RulePackDef DamageEvent_TrapSpike;
	}

	[DefOf]
	public static class KeyBindingDefOf
	{
		public static KeyBindingDef Command_TogglePower;
	}

	[DefOf]
	public static class TerrainDefOf
	{
		public static TerrainDef Soil;
		public static TerrainDef Sand;
		public static TerrainDef Gravel;
		public static TerrainDef WaterDeep;
		public static TerrainDef WaterOceanDeep;
	}

	[DefOf]
	public static class TerrainAffordanceDefOf
	{
		public static TerrainAffordanceDef Light;
		public static TerrainAffordanceDef Heavy;
		public static TerrainAffordanceDef MovingFluid;
	}

	[DefOf]
	public static class PawnCapacityDefOf
	{
		public static PawnCapacityDef Consciousness;
		public static PawnCapacityDef Manipulation;
		public static PawnCapacityDef Talking;
	}

	[DefOf]
	public static class RecordDefOf
	{
		public static RecordDef TimesTendedTo;
		public static RecordDef TimesTendedOther;
	}

	[DefOf]
	public static class RoomStatDefOf
	{
		public static RoomStatDef Cleanliness;
	}

	[DefOf]
	public static class GameConditionDefOf
	{
		public static GameConditionDef Eclipse;
		public static GameConditionDef Aurora;
	}

	[DefOf]
	public static class SkillDefOf
	{
		public static SkillDef Mining;
	}

	[DefOf]
	public static class EffecterDefOf
	{
		public static EffecterDef Drill;
	}
}

namespace Verse
{
	[RimWorld.DefOf]
	public static class SoundDefOf
	{
		public static SoundDef TrapArm;
		public static SoundDef TrapSpring;
		public static SoundDef Designate_Cancel;
		public static SoundDef Designate_Claim;
		public static SoundDef Designate_Failed;
		public static SoundDef EnergyShield_Broken;
		public static SoundDef CommsWindow_Open;
		public static SoundDef CommsWindow_Close;
		public static SoundDef RadioComms_Ambience;
		public static SoundDef Interact_Tend;
	}
}
