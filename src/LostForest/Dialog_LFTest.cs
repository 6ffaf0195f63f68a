/*
 * Shows a modal node-tree dialog that pauses the game and can be left only through its options.
 * Its constructor and texture loading match the update-note dialog. The picture, however, is
 * fitted into a 240 by 350 box pinned near the bottom-right corner, with the node text drawn
 * afterwards.
 */
using UnityEngine;
using Verse;

namespace LostForest
{
    public class Dialog_LFTest : Dialog_NodeTree
    {
		private Texture2D capTex;

        static string TexPath = "System/preview";

		/// <summary>
		/// This stays 0 unless delayed interactivity is requested, in which case it is set half a
		/// second after opening.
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

        public Dialog_LFTest(DiaNode nodeRoot, bool delayInteractivity = false, bool radioMode = false, string title = null)
                : base(nodeRoot, delayInteractivity, radioMode)
        {
            this.title = title;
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
                // A title pushes the content area down by 53 px, leaving room for the 36 px title
                // bar.
                atZero.yMin += 53;
                Widgets.DrawTitleBG(titleRect);
                titleRect.xMin += 9f;
                titleRect.yMin += 5f;
                Widgets.Label(titleRect, this.title);
            }

            texRect = atZero;
            texRect.height = 350;
            texRect.width = 240;
            // The box keeps 40 px from the right edge and 20 px from the bottom. For a content
            // area 584 wide, x becomes 584 - 240 - 40 = 304.
            texRect.x = atZero.width - texRect.width - 40;
            texRect.y = atZero.yMax - texRect.height - 20;

            // The texture keeps its aspect ratio and is scaled to 90 % of the box.
            Widgets.DrawTextureFitted(texRect, capTex, 0.9f);
            // The node is drawn after the picture, so its text and options lie above it.
            base.DrawNode(atZero);
        }

        public void LoadTexture()
        {
            Texture2D temp_capTex = ContentFinder<Texture2D>.Get(TexPath, false);
            if (temp_capTex == null)
            {
                Log.Message("Dialog_LFUpdateNote cannot find texture on " + TexPath);
                // A missing picture is replaced by the game's bad-texture placeholder.
                temp_capTex = ContentFinder<Texture2D>.Get(BaseContent.BadTexPath, true);
            }
            capTex = temp_capTex;
        }
    }
}
