// Part of the plain stand-in for the game host so that the mod can run here: the GUI, windows, dialogs, gizmos and float menus.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using RimWorld;
using UnityEngine;

namespace Verse
{
	public enum GameFont
	{
		Tiny,
		Small,
		Medium
	}

	public static class Text
	{
		public static GameFont Font = GameFont.Small;
		public static TextAnchor Anchor = TextAnchor.UpperLeft;
	}

	public static class GenUI
	{
		public static Rect AtZero(this Rect rect) => new Rect(0f, 0f, rect.width, rect.height);

		public static Rect ContractedBy(this Rect rect, float margin) => new Rect(rect.x + margin, rect.y + margin, rect.width - margin * 2f, rect.height - margin * 2f);

		public static Rect CenteredOnXIn(this Rect rect, Rect otherRect) => new Rect(otherRect.x + (otherRect.width - rect.width) / 2f, rect.y, rect.width, rect.height);

		public static Rect CenteredOnYIn(this Rect rect, Rect otherRect) => new Rect(rect.x, otherRect.y + (otherRect.height - rect.height) / 2f, rect.width, rect.height);
	}

	/// <summary>
	/// Records the labels, bars and scroll views drawn; textures go to GUI.DrawnTextures.
	/// </summary>
	public static class Widgets
	{
		public static readonly List<KeyValuePair<Rect, string>> Labels = new List<KeyValuePair<Rect, string>>();
		public static readonly List<KeyValuePair<Rect, float>> Bars = new List<KeyValuePair<Rect, float>>();
		public static readonly List<Rect> ScrollViews = new List<Rect>();

		public static void Label(Rect rect, string label) => Labels.Add(new KeyValuePair<Rect, string>(rect, label));

		public static void DrawTitleBG(Rect rect) => GUI.DrawTexture(rect, SolidColorMaterials.NewSolidColorTexture(new Color(0.1f, 0.1f, 0.1f)));

		public static void DrawTextureFitted(Rect outerRect, Texture tex, float scale)
		{
			Rect rect = new Rect(0f, 0f, outerRect.width * scale, outerRect.height * scale);
			GUI.DrawTexture(rect.CenteredOnXIn(outerRect).CenteredOnYIn(outerRect), tex);
		}

		public static void FillableBar(Rect rect, float fillPercent, Texture2D fillTex, Texture2D bgTex, bool doBorder)
		{
			Bars.Add(new KeyValuePair<Rect, float>(rect, fillPercent));
			GUI.DrawTexture(rect, bgTex);
			GUI.DrawTexture(new Rect(rect.x, rect.y, rect.width * Mathf.Clamp01(fillPercent), rect.height), fillTex);
		}

		/// <summary>
		/// Only viewRect is recorded, nothing is clipped and scrollPosition never changes, whereas
		/// a real scroll view lets the user scroll and updates that position.
		/// </summary>
		public static void BeginScrollView(Rect outRect, ref Vector2 scrollPosition, Rect viewRect, bool showScrollbars = true) => ScrollViews.Add(viewRect);

		public static void EndScrollView()
		{
		}
	}

	/// <summary>
	/// Lays out rows top to bottom. Simulated input: a queued value is what the next slider returns, and a queued
	/// label is a click on that checkbox; without input a slider returns its value clamped and a checkbox keeps its value.
	/// </summary>
	public class Listing_Standard
	{
		public static readonly Queue<float> QueuedSliderValues = new Queue<float>();
		public static readonly List<string> QueuedCheckboxClicks = new List<string>();
		private Rect listingRect;
		private float curY;

		public void Begin(Rect rect)
		{
			listingRect = rect;
			curY = 0f;
		}

		public void End()
		{
		}

		public void Gap(float gapHeight = 12f) => curY += gapHeight;

		private Rect NextRow(float height)
		{
			Rect rect = new Rect(listingRect.x, listingRect.y + curY, listingRect.width, height);
			curY += height + 2f;
			return rect;
		}

		/// <summary>
		/// Each label row is 24 high whatever its text, and maxHeight and tooltip are ignored,
		/// whereas the game's listing sizes the row to fit the text.
		/// </summary>
		public Rect Label(string label, float maxHeight = -1f, string tooltip = null)
		{
			Rect rect = NextRow(24f);
			Widgets.Label(rect, label);
			return rect;
		}

		public float Slider(float val, float min, float max)
		{
			NextRow(22f);
			return Mathf.Clamp(QueuedSliderValues.Count > 0 ? QueuedSliderValues.Dequeue() : val, min, max);
		}

		public void CheckboxLabeled(string label, ref bool checkOn, string tooltip = null)
		{
			Widgets.Label(NextRow(24f), label);
			if (QueuedCheckboxClicks.Remove(label))
			{
				checkOn = !checkOn;
			}
		}
	}

	public enum WindowLayer
	{
		GameUI
	}

	public abstract class Window
	{
		public bool forcePause;
		public bool absorbInputAroundWindow;
		public bool closeOnAccept = true;
		public bool closeOnCancel = true;
		public SoundDef soundAppear;
		public SoundDef soundClose;
		public SoundDef soundAmbient;

		public virtual Vector2 InitialSize => new Vector2(500f, 500f);

		public abstract void DoWindowContents(Rect inRect);

		public virtual void Close(bool doCloseSound = true) => Find.WindowStack.TryRemove(this, doCloseSound);
	}

	/// <summary>
	/// Keeps the open windows; drawing the stack draws each window's contents in a rectangle of its size.
	/// </summary>
	public class WindowStack
	{
		public readonly List<Window> Windows = new List<Window>();

		public void Add(Window window)
		{
			Windows.Add(window);
			if (window.soundAppear != null)
			{
				Sound.SoundStarter.PlayOneShotOnCamera(window.soundAppear);
			}
		}

		public bool TryRemove(Window window, bool doCloseSound = true)
		{
			if (doCloseSound && window.soundClose != null && Windows.Contains(window))
			{
				Sound.SoundStarter.PlayOneShotOnCamera(window.soundClose);
			}
			return Windows.Remove(window);
		}

		public void WindowStackOnGUI()
		{
			foreach (Window window in Windows.ToList())
			{
				Vector2 size = window.InitialSize;
				window.DoWindowContents(new Rect(0f, 0f, size.x - 36f, size.y - 36f));
			}
		}

		/// <summary>
		/// Runs doWindowFunc at once and ignores every other argument, whereas the game draws it
		/// inside a window placed at rect.
		/// </summary>
		public void ImmediateWindow(int ID, Rect rect, WindowLayer layer, Action doWindowFunc, bool doBackground = true, bool absorbInputAroundWindow = false, float shadowAlpha = 1f)
		{
			doWindowFunc();
		}
	}

	public class DiaOption
	{
		public string text;
		public Action action;
		public bool resolveTree;
		public DiaNode link;
		public Dialog_NodeTree dialog;

		public DiaOption(string text)
		{
			this.text = text;
		}

		/// <summary>
		/// What a click on the option does: its action, then the linked node, or closing the dialog with resolveTree.
		/// </summary>
		public void Activate()
		{
			action?.Invoke();
			if (link != null)
			{
				dialog.GotoNode(link);
			}
			else if (resolveTree)
			{
				dialog.Close();
			}
		}
	}

	public class DiaNode
	{
		public string text;
		public List<DiaOption> options = new List<DiaOption>();

		public DiaNode(string text)
		{
			this.text = text;
		}
	}

	public class Dialog_NodeTree : Window
	{
		protected string title;
		public DiaNode curNode;

		/// <summary>
		/// The delayInteractivity and radioMode arguments are ignored here, whereas in the game
		/// delayInteractivity keeps the options from being clicked for a short time after the
		/// dialog opens.
		/// </summary>
		public Dialog_NodeTree(DiaNode nodeRoot, bool delayInteractivity = false, bool radioMode = false, string title = null)
		{
			this.title = title;
			GotoNode(nodeRoot);
		}

		public string Title => title;

		public void GotoNode(DiaNode node)
		{
			curNode = node;
			node.options.ForEach(o => o.dialog = this);
		}

		public override void DoWindowContents(Rect inRect) => DrawNode(inRect);

		protected void DrawNode(Rect rect)
		{
			Widgets.Label(rect, curNode.text);
			float y = rect.yMax;
			foreach (DiaOption option in curNode.options)
			{
				y -= 30f;
				Widgets.Label(new Rect(rect.x, y, rect.width, 30f), option.text);
			}
		}
	}

	public enum GizmoState
	{
		Clear
	}

	public struct GizmoResult
	{
		public GizmoState State;

		public GizmoResult(GizmoState state)
		{
			State = state;
		}
	}

	public abstract class Gizmo
	{
		public bool disabled;
		public string disabledReason;
		public float order;

		public virtual bool Visible => true;

		public abstract GizmoResult GizmoOnGUI(Vector2 topLeft, float maxWidth);

		public virtual float GetWidth(float maxWidth) => 75f;
	}

	public class Command : Gizmo
	{
		public string defaultLabel;
		public string defaultDesc;
		public Texture2D icon;
		public KeyBindingDef hotKey;

		/// <summary>
		/// Always returns GizmoState.Clear, so no click is ever reported, whereas the game's
		/// command returns an interacted state when clicked.
		/// </summary>
		public override GizmoResult GizmoOnGUI(Vector2 topLeft, float maxWidth)
		{
			Rect rect = new Rect(topLeft.x, topLeft.y, GetWidth(maxWidth), 75f);
			if (icon != null)
			{
				GUI.DrawTexture(rect, icon);
			}
			Widgets.Label(rect, defaultLabel);
			return new GizmoResult(GizmoState.Clear);
		}
	}

	public class Command_Action : Command
	{
		public Action action;
	}

	public class Command_Target : Command
	{
		public TargetingParameters targetingParams;
		public Action<Thing> action;
	}

	public class Command_Toggle : Command
	{
		public Func<bool> getIsActive;
		public Action toggleAction;
	}

	public enum MenuOptionPriority
	{
		Default = 4
	}

	public class FloatMenuOption
	{
		public string Label;
		public Action action;
		public MenuOptionPriority Priority;

		public FloatMenuOption(string label, Action action, MenuOptionPriority priority = MenuOptionPriority.Default, Action<Rect> mouseoverGuiAction = null, Thing revalidateClickTarget = null, float extraPartWidth = 0f, Func<Rect, bool> extraPartOnGUI = null, RimWorld.Planet.WorldObject revalidateWorldClickTarget = null)
		{
			Label = label;
			this.action = action;
			Priority = priority;
		}

		public bool Disabled => action == null;
	}
}

namespace RimWorld
{
	using Verse;

	public class TargetingParameters
	{
		public bool canTargetPawns = true;
		public bool canTargetBuildings = true;
		public bool canTargetFires;
		public bool mapObjectTargetsMustBeAutoAttackable = true;
		public Predicate<TargetInfo> validator;
	}

	/// <summary>
	/// A thing's info card; its card draws the thing's label and description.
	/// </summary>
	public class Dialog_InfoCard : Window
	{
		private Thing thing;

		public Dialog_InfoCard(Thing thing)
		{
			this.thing = thing;
		}

		public override Vector2 InitialSize => new Vector2(950f, 760f);

		public override void DoWindowContents(Rect inRect) => FillCard(inRect);

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected void FillCard(Rect cardRect)
		{
			Widgets.Label(new Rect(cardRect.x, cardRect.y, cardRect.width, 30f), thing.LabelCap);
			Widgets.Label(new Rect(cardRect.x, cardRect.y + 34f, cardRect.width / 2f, cardRect.height - 34f), thing.def.description);
		}
	}

	[StaticConstructorOnStartup]
	public static class TexCommand
	{
		public static readonly Texture2D RearmTrap = ContentFinder<Texture2D>.Get("UI/Commands/RearmTrap");
	}
}
