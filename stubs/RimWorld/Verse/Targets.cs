// Part of the plain stand-in for the game host so that the mod can run here: targets, messages, letters, sounds and logs.
using System.Collections.Generic;
using RimWorld;

namespace Verse
{
	public struct LocalTargetInfo
	{
		private Thing thingInt;
		private IntVec3 cellInt;

		public LocalTargetInfo(Thing thing)
		{
			thingInt = thing;
			cellInt = IntVec3.Invalid;
		}

		public LocalTargetInfo(IntVec3 cell)
		{
			thingInt = null;
			cellInt = cell;
		}

		public static LocalTargetInfo Invalid => new LocalTargetInfo(IntVec3.Invalid);

		public Thing Thing => thingInt;
		public bool HasThing => thingInt != null;
		public IntVec3 Cell => thingInt != null ? thingInt.Position : cellInt;
		public bool IsValid => thingInt != null || cellInt.IsValid;

		public static implicit operator LocalTargetInfo(Thing t) => new LocalTargetInfo(t);
		public static implicit operator LocalTargetInfo(IntVec3 c) => new LocalTargetInfo(c);
		public static bool operator ==(LocalTargetInfo a, LocalTargetInfo b) => a.thingInt == b.thingInt && (a.thingInt != null || a.cellInt == b.cellInt);
		public static bool operator !=(LocalTargetInfo a, LocalTargetInfo b) => !(a == b);
		public override bool Equals(object obj) => obj is LocalTargetInfo t && t == this;
		public override int GetHashCode() => thingInt?.GetHashCode() ?? cellInt.GetHashCode();
		public override string ToString() => thingInt?.ToString() ?? cellInt.ToString();
	}

	public struct TargetInfo
	{
		private Thing thingInt;
		private IntVec3 cellInt;
		private Map mapInt;

		public TargetInfo(Thing thing)
		{
			thingInt = thing;
			cellInt = IntVec3.Invalid;
			mapInt = null;
		}

		public TargetInfo(IntVec3 cell, Map map, bool allowNullMap = false)
		{
			thingInt = null;
			cellInt = cell;
			mapInt = map;
		}

		public Thing Thing => thingInt;
		public IntVec3 Cell => thingInt != null ? thingInt.Position : cellInt;
		public Map Map => thingInt != null ? thingInt.Map : mapInt;

		public static implicit operator TargetInfo(Thing t) => new TargetInfo(t);
	}

	public class LookTargets
	{
		public List<TargetInfo> targets = new List<TargetInfo>();

		public LookTargets(Thing t)
		{
			targets.Add(new TargetInfo(t));
		}

		public LookTargets(TargetInfo target)
		{
			targets.Add(target);
		}

		public static implicit operator LookTargets(Thing t) => new LookTargets(t);
		public static implicit operator LookTargets(TargetInfo target) => new LookTargets(target);
	}

	public class Message
	{
		public string text;
		public MessageTypeDef def;
		public LookTargets lookTargets;
	}

	/// <summary>
	/// Records every message shown.
	/// </summary>
	public static class Messages
	{
		public static readonly List<Message> Recorded = new List<Message>();

		public static void Message(string text, LookTargets lookTargets, MessageTypeDef def, bool historical = true)
		{
			// This only records the call: nothing appears on screen and historical is ignored,
			// whereas the game shows the message and, when historical is true, also keeps it in
			// the message archive.
			Recorded.Add(new Message { text = text, def = def, lookTargets = lookTargets });
		}

		public static void Message(string text, MessageTypeDef def, bool historical = true) => Message(text, null, def, historical);
	}

	public class Letter
	{
		public string label;
		public string text;
		public LetterDef def;
		public LookTargets lookTargets;
	}

	/// <summary>
	/// Keeps every letter received.
	/// </summary>
	public class LetterStack
	{
		public readonly List<Letter> LettersListForReading = new List<Letter>();

		public void ReceiveLetter(string label, string text, LetterDef textLetterDef, LookTargets lookTargets = null, Faction relatedFaction = null, string debugInfo = null)
		{
			// Only label, text, def and targets are kept, and relatedFaction and debugInfo are
			// ignored; the game builds a letter from these and shows it on screen.
			LettersListForReading.Add(new Letter { label = label, text = text, def = textLetterDef, lookTargets = lookTargets });
		}
	}

	public class LogEntry
	{
	}

	public class LogEntry_DamageResult : LogEntry
	{
	}

	public class BattleLogEntry_DamageTaken : LogEntry_DamageResult
	{
		public Pawn recipient;
		public RulePackDef ruleDef;

		public BattleLogEntry_DamageTaken(Pawn recipient, RulePackDef ruleDef, Pawn initiator = null)
		{
			this.recipient = recipient;
			this.ruleDef = ruleDef;
		}
	}

	public class BattleLog
	{
		public readonly List<LogEntry> Entries = new List<LogEntry>();

		public void Add(LogEntry entry) => Entries.Add(entry);
	}

	public class LanguageWorker
	{
		public string WithIndefiniteArticlePostProcessed(string str) => ("aeiouAEIOU".IndexOf(str[0]) >= 0 ? "an " : "a ") + str;
	}
}

namespace Verse.Sound
{
	public struct SoundInfo
	{
		public TargetInfo Maker;

		public static implicit operator SoundInfo(TargetInfo source) => new SoundInfo { Maker = source };
		public static implicit operator SoundInfo(Thing sourceThing) => new SoundInfo { Maker = new TargetInfo(sourceThing) };
	}

	/// <summary>
	/// Records every sound played.
	/// </summary>
	public static class SoundStarter
	{
		public static readonly List<SoundDef> Played = new List<SoundDef>();

		/// <summary>
		/// The def is recorded and info is ignored, so nothing is heard; the game plays the sound
		/// at the given target.
		/// </summary>
		public static void PlayOneShot(this SoundDef soundDef, SoundInfo info) => Played.Add(soundDef);

		public static void PlayOneShotOnCamera(this SoundDef soundDef, Map onlyThisMap = null) => Played.Add(soundDef);
	}
}
