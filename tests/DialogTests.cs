using System.Linq;
using RimWorld;
using UnityEngine;
using Verse;
using Xunit;

namespace LostForest.Tests
{
	public class DialogTests : HostTest
	{
		/// <summary>
		/// Single throws unless exactly one texture was drawn at that exact rectangle.
		/// </summary>
		private static Texture DrawnAt(float x, float y, float width, float height) => GUI.DrawnTextures.Single(t => t.Key.x == x && t.Key.y == y && t.Key.width == width && t.Key.height == height).Value;

		[Fact]
		public void AnInfoCardShowsThePortraitOfAKindWithAnEntryOnly()
		{
			Host.NewGame();
			Pawn foxia = Host.Spawn(LFPawnKindDefOf.LF_Foxia, new IntVec3(3, 0, 3));
			new Dialog_InfoCard(foxia).DoWindowContents(new Rect(0f, 0f, 1000f, 700f));
			// In a 1000 × 700 card, the Foxia portrait is drawn at x 576, 384 wide and 576 tall.
			Assert.Equal("LF_Foxia", DrawnAt(576f, 62f, 384f, 576f).name);
			Assert.Contains(Widgets.Labels, l => l.Value == "Foxia");

			GUI.DrawnTextures.Clear();
			// A Muffalo has no portrait entry, so the card draws no texture.
			new Dialog_InfoCard(Host.Spawn(DefDatabase<PawnKindDef>.GetNamed("Muffalo"), new IntVec3(5, 0, 5))).DoWindowContents(new Rect(0f, 0f, 1000f, 700f));
			Assert.Empty(GUI.DrawnTextures);
		}

		[Fact]
		public void DialogEventDrawsTitlePortraitAndNodeAndFallsBackToTheBadTexture()
		{
			Host.NewGame();
			DiaNode node = new DiaNode("txt_Node");
			node.options.Add(new DiaOption("txt_Option"));
			// SetTex is static, so the texture set here stays for later dialogs until the Clear
			// call at the end of the test.
			Dialog_Event.SetTex(DiaType.Right, DiaTexPath.Dragonia_t);
			new Dialog_Event(node, false, false, "txt_Title").DoWindowContents(new Rect(0f, 0f, 584f, 444f));
			string[] labels = Widgets.Labels.Select(l => l.Value).ToArray();
			// Labels arrive in drawing order: title, node text, then the option.
			Assert.Equal(new[] { "txt_Title", "txt_Node", "txt_Option" }, labels);
			Assert.Equal("Dragonia_t", DrawnAt(324f, 51f, 240f, 360f).name);

			GUI.DrawnTextures.Clear();
			Dialog_Event.SetTex(DiaType.Right, "System/Dialog/Nothing");
			new Dialog_Event(node).DoWindowContents(new Rect(0f, 0f, 584f, 444f));
			// A path with no texture is logged, and the fixed BadTexture is drawn in its place.
			Assert.Contains("Dialog_Event cannot find texture on System/Dialog/Nothing", Log.Messages);
			Assert.Equal("BadTexture", GUI.DrawnTextures.Single().Value.name);
			Dialog_Event.SetTex(DiaType.Clear);
		}

		[Fact]
		public void TheUpdateNoteAndTheTestDialogDrawTheirPicturesAndNodes()
		{
			Host.NewGame();
			new Dialog_LFUpdateNote(new DiaNode("txt_Note"), false, false, "txt_Title").DoWindowContents(new Rect(0f, 0f, 584f, 444f));
			// The background sits 3.5 below y 53.
			Assert.Equal("Dialog_BG_UpdateNote", DrawnAt(2f, 53f + 3.5f, 580f, 384f).name);
			Assert.Contains(Widgets.Labels, l => l.Value == "txt_Note");

			// TestTree opens the test dialog on the window stack; drawing the stack shows the
			// preview picture, and activating the first option closes the window.
			Find.World.GetComponent<LF_WorldManager>().TestTree();
			Dialog_LFTest test = Assert.IsType<Dialog_LFTest>(Find.WindowStack.Windows.Single());
			Find.WindowStack.WindowStackOnGUI();
			Assert.Equal("preview", GUI.DrawnTextures.Last().Value.name);
			test.curNode.options[0].Activate();
			Assert.Empty(Find.WindowStack.Windows);
		}
	}
}
