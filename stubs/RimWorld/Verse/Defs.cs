// Part of the plain stand-in for the game host so that the mod can run here: the def classes and their database.
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using UnityEngine;
using Verse.AI;

namespace Verse
{
	public class Def
	{
		public string defName = "UnnamedDef";
		public string label;
		public string description;

		public override string ToString() => defName;
	}

	/// <summary>
	/// Holds the loaded defs of one class; a def is also held by the database of each def base class.
	/// </summary>
	public static class DefDatabase<T> where T : Def
	{
		private static readonly List<T> defsList = new List<T>();
		private static readonly Dictionary<string, T> defsByName = new Dictionary<string, T>();

		public static IEnumerable<T> AllDefs => defsList;

		public static void Add(T def)
		{
			if (defsByName.ContainsKey(def.defName))
			{
				defsList.Remove(defsByName[def.defName]);
			}
			defsByName[def.defName] = def;
			defsList.Add(def);
		}

		public static T GetNamed(string defName, bool errorOnFail = true)
		{
			T def = GetNamedSilentFail(defName);
			if (def == null && errorOnFail)
			{
				Log.Error("DefDatabase<" + typeof(T).Name + ">: no def named " + defName + " among " + defsList.Count + ".");
			}
			return def;
		}

		public static T GetNamedSilentFail(string defName) => defName != null && defsByName.TryGetValue(defName, out T def) ? def : null;
	}

	public class StatModifier
	{
		public StatDef stat;
		public float value;
	}

	public class GraphicData
	{
		public string texPath;
		public Type graphicClass = typeof(Graphic_Single);
		public Vector2 drawSize = Vector2.one;
		public Color color = Color.white;
		private Graphic cachedGraphic;

		public Graphic Graphic => cachedGraphic ?? (cachedGraphic = GraphicDatabase.Get(graphicClass, texPath, ShaderDatabase.Transparent, drawSize, color));
	}

	public class BuildableDef : Def
	{
		public List<StatModifier> statBases = new List<StatModifier>();
		public List<Type> placeWorkers;
		public List<ResearchProjectDef> researchPrerequisites;
		public GraphicData graphicData;
		public AltitudeLayer altitudeLayer = AltitudeLayer.Item;
		public Traversability passability;
		private List<PlaceWorker> placeWorkersInstantiated;

		public bool IsResearchFinished => researchPrerequisites == null || researchPrerequisites.All(x => x.IsFinished);

		public List<PlaceWorker> PlaceWorkers => placeWorkersInstantiated ?? (placeWorkersInstantiated = (placeWorkers ?? new List<Type>()).Select(t => (PlaceWorker)Activator.CreateInstance(t)).ToList());

		/// <summary>
		/// Only the def's own statBases entry or the stat's defaultBaseValue is returned, whereas
		/// the game's version goes through the stat's worker and its modifiers.
		/// </summary>
		public float GetStatValueAbstract(StatDef stat)
		{
			StatModifier mod = statBases.FirstOrDefault(x => x.stat == stat);
			return mod != null ? mod.value : stat.defaultBaseValue;
		}
	}

	public class TerrainDef : BuildableDef
	{
		public List<TerrainAffordanceDef> affordances = new List<TerrainAffordanceDef>();
		public float fertility;
	}

	public class BuildingProperties
	{
		public float trapPeacefulWildAnimalsSpringChanceFactor = 1f;
		public bool trapDestroyOnSpring;
	}

	public enum Intelligence
	{
		Animal,
		ToolUser,
		Humanlike
	}

	public class RaceProperties
	{
		public Intelligence intelligence;
		public bool isFlesh = true;
		public float baseBodySize = 1f;
		public ThinkTreeDef thinkTreeMain;
		public ThingDef meatDef;

		public bool Animal => intelligence == Intelligence.Animal;
		public bool Humanlike => intelligence == Intelligence.Humanlike;
		public bool ToolUser => intelligence >= Intelligence.ToolUser;
		public bool IsFlesh => isFlesh;
	}

	public class ProjectileProperties
	{
		public DamageDef damageDef;
		public int damageAmountBase = 10;
	}

	public class MoteProperties
	{
		public float solidTime = 1f;
		public float fadeOutTime = 1f;
	}

	public class ThingDef : BuildableDef
	{
		public Type thingClass = typeof(ThingWithComps);
		public ThingCategory category;
		public List<CompProperties> comps = new List<CompProperties>();
		public RaceProperties race;
		public BuildingProperties building;
		public ProjectileProperties projectile;
		public MoteProperties mote;
		public List<VerbProperties> verbs;
		public List<string> tradeTags;
		public ThingDef blueprintDef;
		public float specialDisplayRadius;
		public bool useHitPoints = true;

		public List<VerbProperties> Verbs => verbs ?? new List<VerbProperties>();

		public bool IsWeaponUsingProjectiles => Verbs.Any(x => x.defaultProjectile != null);
	}

	public class PawnKindDef : Def
	{
		public ThingDef race;
	}

	public class HediffDef : Def
	{
		public Type hediffClass = typeof(HediffWithComps);
		public List<HediffCompProperties> comps;
		public bool tendable;
		public float initialSeverity = 0.5f;
		public float maxSeverity = float.MaxValue;

		public T CompProps<T>() where T : HediffCompProperties => comps?.OfType<T>().FirstOrDefault();

		public static HediffDef Named(string defName) => DefDatabase<HediffDef>.GetNamed(defName);
	}

	public class JobDef : Def
	{
		public Type driverClass;
		public string reportString = "Doing something.";
		public int joyDuration = 4000;
		public bool casualInterruptible = true;
	}

	public class DamageDef : Def
	{
		public HediffDef hediff;
		public bool isRanged;
		public bool isExplosive;
		public float buildingDamageFactor = 1f;
		public float plantDamageFactor = 1f;
	}

	public class SoundDef : Def
	{
	}

	public class MentalStateDef : Def
	{
		public bool IsAggro;
	}

	public class ThinkTreeDef : Def
	{
		public ThinkNode thinkRoot;
	}

	public class MessageTypeDef : Def
	{
	}

	public class LetterDef : Def
	{
	}

	public class RulePackDef : Def
	{
	}

	public class EffecterDef : Def
	{
	}

	public class PawnCapacityDef : Def
	{
	}

	public class KeyBindingDef : Def
	{
	}

	public class TerrainAffordanceDef : Def
	{
	}

	public class ResearchProjectDef : Def
	{
		public bool IsFinished => Find.ResearchManager.IsFinished(this);
	}
}

namespace RimWorld
{
	using Verse;

	public class StatDef : Def
	{
		public float defaultBaseValue = 1f;
	}

	public class RoomStatDef : Def
	{
	}

	public class RecordDef : Def
	{
	}

	public class SkillDef : Def
	{
	}

	public class GameConditionDef : Def
	{
	}

	public class BiomeDef : Def
	{
		public float forageability = 1f;
	}

	public class TraitDef : Def
	{
	}

	public class PawnRelationDef : Def
	{
	}

	public class ThoughtDef : Def
	{
		public Type workerClass;
		private ThoughtWorker workerInt;

		public ThoughtWorker Worker
		{
			get
			{
				if (workerInt == null && workerClass != null)
				{
					workerInt = (ThoughtWorker)Activator.CreateInstance(workerClass);
					workerInt.def = this;
				}
				return workerInt;
			}
		}
	}

	public class IncidentCategoryDef : Def
	{
		public bool needsParmsPoints;
	}

	public class IncidentDef : Def
	{
		public IncidentCategoryDef category;
		public Type workerClass;
		private IncidentWorker workerInt;

		public IncidentWorker Worker
		{
			get
			{
				if (workerInt == null)
				{
					workerInt = (IncidentWorker)Activator.CreateInstance(workerClass);
					workerInt.def = this;
				}
				return workerInt;
			}
		}
	}

	public class SitePartDef : Def
	{
	}

	public class SiteCoreDef : Def
	{
	}

	public class JoyGiverDef : Def
	{
		public Type giverClass;
		public JobDef jobDef;
		private JoyGiver workerInt;

		public JoyGiver Worker
		{
			get
			{
				if (workerInt == null)
				{
					workerInt = (JoyGiver)Activator.CreateInstance(giverClass);
					workerInt.def = this;
				}
				return workerInt;
			}
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class DefOf : Attribute
	{
	}
}
