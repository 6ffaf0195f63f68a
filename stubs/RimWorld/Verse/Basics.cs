// Part of the plain stand-in for the game host so that the mod can run here: log, random numbers, small value types.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace Verse
{
	/// <summary>
	/// Records every line in plain lists and writes it to the console.
	/// </summary>
	public static class Log
	{
		public static readonly List<string> Messages = new List<string>();
		public static readonly List<string> Warnings = new List<string>();
		public static readonly List<string> Errors = new List<string>();
		private static readonly HashSet<int> usedKeys = new HashSet<int>();

		/// <summary>
		/// The ignoreStopLoggingLimit argument is ignored and every line is kept, whereas the game
		/// stops logging after a message limit unless that flag is set.
		/// </summary>
		public static void Message(string message, bool ignoreStopLoggingLimit = false) => Write(Messages, message, "");

		public static void Warning(string text, bool ignoreStopLoggingLimit = false) => Write(Warnings, text, "Warning: ");

		public static void Error(string text, bool ignoreStopLoggingLimit = false) => Write(Errors, text, "Error: ");

		public static void ErrorOnce(string text, int key, bool ignoreStopLoggingLimit = false)
		{
			if (usedKeys.Add(key))
			{
				Error(text);
			}
		}

		private static void Write(List<string> list, string text, string prefix)
		{
			list.Add(text);
			Console.WriteLine(prefix + text);
		}
	}

	/// <summary>
	/// Seedable random numbers with a state stack, as the mod's callers use them.
	/// </summary>
	public static class Rand
	{
		private static System.Random random = new System.Random();
		private static readonly Stack<System.Random> stack = new Stack<System.Random>();

		public static int Seed
		{
			set => random = new System.Random(value);
		}

		public static float Value => (float)random.NextDouble();

		public static float Range(float min, float max) => min + (max - min) * Value;

		public static int Range(int min, int max) => max <= min ? min : random.Next(min, max);

		public static bool Chance(float chance) => chance >= 1f || (chance > 0f && Value < chance);

		/// <summary>
		/// PushState stores the same System.Random object, not a copy of its state, so values drawn
		/// before PopState are not rewound. In the game, PopState restores the exact state saved by
		/// PushState.
		/// </summary>
		public static void PushState() => stack.Push(random);

		public static void PopState() => random = stack.Pop();

		public static int RandSeedForHour(Thing t, int salt) => Gen.HashCombineInt(Gen.HashCombineInt(t.thingIDNumber, Find.TickManager.TicksAbs / 2500), salt);

		/// <summary>
		/// True with the chance that an event of mean time mtb (in units of mtbUnit ticks) happens within checkDuration ticks.
		/// </summary>
		public static bool MTBEventOccurs(float mtb, float mtbUnit, float checkDuration)
		{
			if (mtb <= 0f)
			{
				return true;
			}
			double chance = 1.0 - Math.Pow(1.0 - 1.0 / (mtb * mtbUnit), checkDuration);
			return Value < chance;
		}
	}

	public static class Gen
	{
		public static int HashCombineInt(int seed, int value) => unchecked((int)(seed ^ (value + 0x9e3779b9 + (seed << 6) + (seed >> 2))));

		public static bool IsHashIntervalTick(this Thing t, int interval) => (Find.TickManager.TicksGame + t.thingIDNumber) % interval == 0;
	}

	public static class GenList
	{
		public static List<T> ListFullCopy<T>(this List<T> source) => new List<T>(source);
	}

	public static class GenCollection
	{
		public static bool NullOrEmpty<T>(this IList<T> list) => list == null || list.Count == 0;

		public static bool Any<T>(this List<T> list, Predicate<T> predicate) => list.FindIndex(predicate) >= 0;

		public static T RandomElement<T>(this IEnumerable<T> source)
		{
			List<T> list = source.ToList();
			return list.Count == 0 ? default(T) : list[Rand.Range(0, list.Count)];
		}
	}

	public static class GenText
	{
		public static string CapitalizeFirst(this string str) => string.IsNullOrEmpty(str) ? str : char.ToUpperInvariant(str[0]) + str.Substring(1);

		public static string ToStringPercent(this float f) => (f * 100f).ToString("F0", CultureInfo.InvariantCulture) + "%";

		public static string ToStringPercent(this float f, string format) => (f * 100f).ToString(format, CultureInfo.InvariantCulture) + "%";

		public static string ToStringPercentEmptyZero(this float f, string format = "F0") => f == 0f ? "" : f.ToStringPercent(format);
	}

	public static class GenColor
	{
		public static bool IndistinguishableFrom(this Color a, Color b) => Math.Abs(a.r - b.r) + Math.Abs(a.g - b.g) + Math.Abs(a.b - b.b) + Math.Abs(a.a - b.a) < 0.005f;
	}

	public struct IntRange
	{
		public int min;
		public int max;

		public IntRange(int min, int max)
		{
			this.min = min;
			this.max = max;
		}

		public int RandomInRange => Rand.Range(min, max + 1);
	}

	public struct FloatRange
	{
		public float min;
		public float max;

		public FloatRange(float min, float max)
		{
			this.min = min;
			this.max = max;
		}

		public float RandomInRange => Rand.Range(min, max);
	}

	public struct AcceptanceReport
	{
		private readonly bool accepted;
		private readonly string reason;

		public AcceptanceReport(string reason)
		{
			accepted = false;
			this.reason = reason;
		}

		private AcceptanceReport(bool accepted)
		{
			this.accepted = accepted;
			reason = null;
		}

		public bool Accepted => accepted;
		public string Reason => reason;

		public static implicit operator AcceptanceReport(bool value) => new AcceptanceReport(value);
		public static implicit operator AcceptanceReport(string reason) => new AcceptanceReport(reason);
	}

	public enum AltitudeLayer : byte
	{
		Item = 8,
		Blueprint = 13,
		MoteOverhead = 17
	}

	public static class Altitudes
	{
		public static float AltitudeFor(AltitudeLayer alt) => (float)alt * 0.3846154f;
	}

	public enum RotationDirection
	{
		Clockwise,
		Counterclockwise,
		Opposite
	}

	public struct Rot4
	{
		private byte rotInt;

		public Rot4(int newRot)
		{
			rotInt = (byte)(((newRot % 4) + 4) % 4);
		}

		public static Rot4 North => new Rot4(0);
		public static Rot4 South => new Rot4(2);

		public float AsAngle => rotInt * 90f;

		public IntVec3 FacingCell
		{
			get
			{
				switch (rotInt)
				{
					case 0: return IntVec3.North;
					case 1: return IntVec3.East;
					case 2: return IntVec3.South;
					default: return IntVec3.West;
				}
			}
		}

		public void Rotate(RotationDirection rotDir)
		{
			if (rotDir == RotationDirection.Clockwise)
			{
				rotInt = (byte)((rotInt + 1) % 4);
			}
			else if (rotDir == RotationDirection.Counterclockwise)
			{
				rotInt = (byte)((rotInt + 3) % 4);
			}
			else if (rotDir == RotationDirection.Opposite)
			{
				rotInt = (byte)((rotInt + 2) % 4);
			}
		}

		public static bool operator ==(Rot4 a, Rot4 b) => a.rotInt == b.rotInt;
		public static bool operator !=(Rot4 a, Rot4 b) => a.rotInt != b.rotInt;
		public override bool Equals(object obj) => obj is Rot4 r && r == this;
		public override int GetHashCode() => rotInt;
		public override string ToString() => rotInt.ToString();
	}

	public struct IntVec3
	{
		public int x;
		public int y;
		public int z;

		public IntVec3(int x, int y, int z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static IntVec3 Invalid => new IntVec3(-1000, -1000, -1000);
		public static IntVec3 North => new IntVec3(0, 0, 1);
		public static IntVec3 East => new IntVec3(1, 0, 0);
		public static IntVec3 South => new IntVec3(0, 0, -1);
		public static IntVec3 West => new IntVec3(-1, 0, 0);
		public static IntVec3 NorthWest => new IntVec3(-1, 0, 1);
		public static IntVec3 NorthEast => new IntVec3(1, 0, 1);
		public static IntVec3 SouthWest => new IntVec3(-1, 0, -1);
		public static IntVec3 SouthEast => new IntVec3(1, 0, -1);

		public bool IsValid => y >= 0;
		public float LengthHorizontal => (float)Math.Sqrt(x * x + z * z);
		public int LengthHorizontalSquared => x * x + z * z;

		public Vector3 ToVector3() => new Vector3(x, y, z);
		public Vector3 ToVector3ShiftedWithAltitude(AltitudeLayer AltLayer) => new Vector3(x + 0.5f, Altitudes.AltitudeFor(AltLayer), z + 0.5f);

		public bool InHorDistOf(IntVec3 otherLoc, float maxDist)
		{
			float dx = x - otherLoc.x;
			float dz = z - otherLoc.z;
			return dx * dx + dz * dz <= maxDist * maxDist;
		}

		public static IntVec3 operator +(IntVec3 a, IntVec3 b) => new IntVec3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static IntVec3 operator -(IntVec3 a, IntVec3 b) => new IntVec3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static bool operator ==(IntVec3 a, IntVec3 b) => a.x == b.x && a.z == b.z && a.y == b.y;
		public static bool operator !=(IntVec3 a, IntVec3 b) => !(a == b);
		public override bool Equals(object obj) => obj is IntVec3 v && v == this;
		public override int GetHashCode() => (x * 7919) ^ (z * 104729) ^ y;
		public override string ToString() => $"({x}, {y}, {z})";
	}

	public static class IntVec3Utility
	{
		public static IntVec3 ToIntVec3(this Vector3 v) => new IntVec3((int)v.x, 0, (int)v.z);
	}

	public enum ThingCategory
	{
		None,
		Pawn,
		Item,
		Building,
		Plant,
		Projectile,
		Attachment,
		Mote,
		Ethereal
	}

	public enum Traversability
	{
		Standable,
		Impassable
	}

	public enum Danger
	{
		Unspecified,
		None,
		Deadly
	}

	public enum TraverseMode
	{
		ByPawn
	}

	public enum PathEndMode
	{
		OnCell,
		Touch,
		ClosestTouch,
		InteractionCell
	}

	public struct TraverseParms
	{
		public Pawn pawn;
		public Danger maxDanger;
		public TraverseMode mode;
		public bool canBash;

		public static TraverseParms For(Pawn pawn, Danger maxDanger = Danger.Deadly, TraverseMode mode = TraverseMode.ByPawn, bool canBash = false)
		{
			return new TraverseParms { pawn = pawn, maxDanger = maxDanger, mode = mode, canBash = canBash };
		}
	}
}
