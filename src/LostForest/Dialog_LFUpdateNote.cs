/*
 * Shows a modal node-tree dialog that pauses the game and swallows input around the window. It can
 * be closed only through its dialog options, since accept and cancel are disabled. The constructor
 * loads a background texture. DoWindowContents draws an optional title bar, centres that texture
 * in the remaining area, and then draws the node text on top of it.
 */
using UnityEngine;
using Verse;

namespace LostForest
{
    [StaticConstructorOnStartup]
    public class Dialog_LFUpdateNote : Dialog_NodeTree
    {
		private Texture2D capTex;

        static string TexPath = "System/Dialog_BG_UpdateNote";

		/// <summary>
		/// This holds a realtime threshold; it stays 0 unless delayed interactivity is requested,
		/// so InteractiveNow is true from the start.
		/// </summary>
		private float makeInteractiveAtTime;

		private const float InteractivityDelay = 0.5f;

		private const float TitleHeight = 36f;

		public override Vector2 InitialSize
		{
			get
			{
				return new Vector2(620f, 480f);
			}
		}

		private bool InteractiveNow
		{
			get
			{
				return Time.realtimeSinceStartup >= this.makeInteractiveAtTime;
			}
		}

        public Dialog_LFUpdateNote(DiaNode nodeRoot, bool delayInteractivity = false, bool radioMode = false, string title = null)
                : base(nodeRoot, delayInteractivity, radioMode)
        {
            this.title = title;
            // The root node is entered at once, so DrawNode has content from the first frame.
            this.GotoNode(nodeRoot);
            this.forcePause = true;
            this.absorbInputAroundWindow = true;
            this.closeOnAccept = false;
            this.closeOnCancel = false;

            if (delayInteractivity)
                makeInteractiveAtTime = Time.realtimeSinceStartup + InteractivityDelay;
            this.soundAppear = SoundDefOf.CommsWindow_Open;
            this.soundClose = SoundDefOf.CommsWindow_Close;
            if (radioMode)
                this.soundAmbient = SoundDefOf.RadioComms_Ambience;
            // The texture is loaded once here rather than on every GUI pass.
            LoadTexture();
        }

        public override void DoWindowContents(Rect inRect)
		{
            Rect atZero = inRect.AtZero();
            Rect texRect;
            if (this.title != null)
            {
                Text.Font = GameFont.Small;
                Rect titleRect = atZero;
                titleRect.height = TitleHeight;
                // With a title, the content area starts 53 px lower, leaving room for the 36 px
                // title bar plus a gap.
                atZero.yMin += 53;
                Widgets.DrawTitleBG(titleRect);
                titleRect.xMin += 9f;
                titleRect.yMin += 5f;
                Widgets.Label(titleRect, this.title);
            }
            texRect = atZero;
            // The 580 by 384 texture is centred both ways in the remaining area, inside the 620 by
            // 480 window.
            texRect.height = 384f;
            texRect.width = 580f;
            texRect = texRect.CenteredOnXIn(atZero);
            texRect = texRect.CenteredOnYIn(atZero);

            // The texture is drawn before the node, so options and text appear over the
            // background.
            GUI.DrawTexture(texRect, capTex);
            base.DrawNode(atZero);
        }

        public void LoadTexture()
        {
            Texture2D temp_capTex = ContentFinder<Texture2D>.Get(TexPath, false);
            if (temp_capTex == null)
            {
                Log.Message("Dialog_LFUpdateNote cannot find texture on " + TexPath);
                // A missing texture is replaced by the game's bad-texture placeholder, with
                // failure reporting enabled this time.
                temp_capTex = ContentFinder<Texture2D>.Get(BaseContent.BadTexPath, true);
            }
            capTex = temp_capTex;
        }
    }
}
