/*
 * Shows event dialogue in a node-tree window that can place a portrait texture beside the text.
 * The portrait's path, loaded texture and position are static, so SetTex changes them for every
 * Dialog_Event at once and the next draw picks them up. Of the positions, only the right-hand one
 * draws anything. LFICPortrait separately builds a key-to-texture list from every
 * LFICPDataXmlLoader def.
 */
using System.Collections.Generic;
using RimWorld;
using UnityEngine;
using Verse;

namespace LostForest
{
	[StaticConstructorOnStartup]
	public class Dialog_Event : Dialog_NodeTree
	{
		private static int position = 0;
		private const float TitleHeight = 36f;
		private float makeInteractiveAtTime;
		private const float InteractivityDelay = 0.5f;
		public override Vector2 InitialSize
		{
			get
			{
				return new Vector2(620.0f, 480f);
			}
		}

		private bool InteractiveNow
		{
			get
			{
				return Time.realtimeSinceStartup >= this.makeInteractiveAtTime;
			}
		}

		public Dialog_Event(DiaNode nodeRoot, bool delayInteractivity = false, bool radioMode = false, string title = null)
			: base(nodeRoot, delayInteractivity, radioMode, null)
		{
			// The title is kept here rather than passed to the base constructor, and
			// DoWindowContents draws it itself.
			this.title = title;
			this.GotoNode(nodeRoot);
			this.forcePause = true;
			this.absorbInputAroundWindow = true;
			this.closeOnAccept = false;
			this.closeOnCancel = false;
			if (delayInteractivity)
				this.makeInteractiveAtTime = Time.realtimeSinceStartup + InteractivityDelay;
			this.soundAppear = SoundDefOf.CommsWindow_Open;
			this.soundClose = SoundDefOf.CommsWindow_Close;
			if (radioMode)
			{
				this.soundAmbient = SoundDefOf.RadioComms_Ambience;
			}
			LoadTexture();
		}

		public override void DoWindowContents(Rect inRect)
		{
			Rect rect = inRect.AtZero();
			if (this.title != null)
			{
				Text.Font = GameFont.Medium;
				Rect rect2 = rect;
				rect2.height = TitleHeight;
				// A title takes a bar 36 high and pushes the node text down by 53.
				rect.yMin = rect.yMin + 53f;
				Widgets.DrawTitleBG(rect2);
				rect2.xMin = rect2.xMin + 9f;
				rect2.yMin = rect2.yMin + 5f;
				Widgets.Label(rect2, this.title);
			}
			switch (position)
			{
				case 0:
					break;
				case 1: 
					var rect_Cap = rect;
					rect_Cap.height = 360f;
					rect_Cap.width = 240f;
					// The portrait box is 240 by 360, set 20 in from the right edge and extending
					// 20 past the bottom: x = width - 260 and y = height - 340.
					rect_Cap.x = (rect.width - rect_Cap.width) - 20f;
					rect_Cap.y = rect.height - rect_Cap.height + 20f;
					Widgets.DrawTextureFitted(rect_Cap, capTex, 1f);
					break;
				case 2: break;
				case 3: break;
				case 4: break;
			}
			base.DrawNode(rect);
		}

		static Texture2D capTex;
		static string TexPath = "Things/Empty";

		public static void ClearTex() => position = 0;

		public static void SetTex(DiaType usage, string path = null)
		{
			switch (usage)
			{
				case DiaType.Clear:
					position = 0;
					break;
				case DiaType.Right:
					position = 1;
					// The texture is reloaded only when the path changes. Clear keeps the current
					// path and texture and just hides the portrait.
					if (TexPath != path)
					{
						TexPath = path;
						LoadTexture();
					} 
					break;
				case DiaType.Left:
					position = 2;
					if (TexPath != path)
					{
						TexPath = path;
						LoadTexture();
					}
					break;
				case DiaType.Mid:
					position = 3;
					if (TexPath != path)
					{
						TexPath = path;
						LoadTexture();
					}
					break;
				case DiaType.Center:
					position = 4;
					if (TexPath != path)
					{
						TexPath = path;
						LoadTexture();
					}
					break;
				default: Log.Message("Dialog_Event.SetTex() 1st index must be 0 to 4."); break;
			}
		}

		public static void LoadTexture()
		{
			var icp = ContentFinder<Texture2D>.Get(TexPath, false);
			if (icp == null)
			{
				Log.Message("Dialog_Event cannot find texture on " + TexPath);
				// A missing texture is logged and replaced by the game's bad-texture placeholder,
				// so capTex is not left null.
				icp = ContentFinder<Texture2D>.Get(BaseContent.BadTexPath);
			}
			capTex = icp;
		}
	}

	public static class LFICPortrait
	{
		/// <summary>
		/// Built once, when LFICPortrait is first used, so the loader defs must already be in the
		/// database. An entry whose texture is missing is still added, using the placeholder.
		/// </summary>
		public static List<LFICPData> Portraits = Init();

		public static List<LFICPData> Init()
		{
			var lst = new List<LFICPData>();
			foreach (var loader in DefDatabase<Data.LFICPDataXmlLoader>.AllDefs)
			{
				foreach (var kvp in loader.ICPortraitData)
				{
					var icp = new LFICPData();
					icp.key = kvp.Key;
					icp.texPath = kvp.Value;
					icp.tex2D = ContentFinder<Texture2D>.Get(icp.texPath, false);
					if (icp.tex2D == null)
					{
						Log.Message("LFICPortrait cannot find texture on " + icp.texPath);
						icp.tex2D = ContentFinder<Texture2D>.Get(BaseContent.BadTexPath);
					}
					lst.Add(icp);
				}
			}
			return lst;
		}
	}

	public class LFICPData
	{
		public string key;
		public string texPath;
		public Texture2D tex2D;
	}
}
