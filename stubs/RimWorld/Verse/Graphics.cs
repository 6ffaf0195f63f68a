// Part of the plain stand-in for the game host so that the mod can run here: graphics, materials and drawing helpers.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Verse
{
	public static class ShaderDatabase
	{
		public static readonly Shader Transparent = new Shader("Transparent");
		public static readonly Shader TransparentPostLight = new Shader("TransparentPostLight");
		public static readonly Shader MoteGlow = new Shader("MoteGlow");
	}

	public static class ShaderPropertyIDs
	{
		/// <summary>
		/// A fixed ID here; the game gets it from Shader.PropertyToID.
		/// </summary>
		public static readonly int Color = 1;
	}

	public static class MeshPool
	{
		public static readonly Mesh plane10 = new Mesh { name = "plane10" };
	}

	public static class SolidColorMaterials
	{
		/// <summary>
		/// Ignores sortOrder and makes a new material on each call, where the game keeps one cached
		/// material per color.
		/// </summary>
		public static Material SimpleSolidColorMaterial(Color col, bool sortOrder = false) => new Material(ShaderDatabase.Transparent) { color = col };

		public static Texture2D NewSolidColorTexture(Color color) => new Texture2D("SolidColorTex") { color = color };
	}

	public class Graphic
	{
		public GraphicData data;
		public string path;
		public Shader shader;
		public Color color = Color.white;
		public Vector2 drawSize = Vector2.one;

		public Color Color => color;

		public virtual Material MatSingle => null;

		public virtual void Init(string path, Shader shader, Vector2 drawSize, Color color)
		{
			this.path = path;
			this.shader = shader;
			this.drawSize = drawSize;
			this.color = color;
			data = new GraphicData { texPath = path, graphicClass = GetType(), drawSize = drawSize, color = color };
		}

		public void Draw(Vector3 loc, Rot4 rot, Thing thing, float extraRotation = 0f) => DrawWorker(loc, rot, thing.def, thing, extraRotation);

		public void DrawFromDef(Vector3 loc, Rot4 rot, ThingDef thingDef, float extraRotation = 0f) => DrawWorker(loc, rot, thingDef, null, extraRotation);

		public virtual void DrawWorker(Vector3 loc, Rot4 rot, ThingDef thingDef, Thing thing, float extraRotation)
		{
			Matrix4x4 matrix = Matrix4x4.TRS(loc, Quaternion.AngleAxis(rot.AsAngle + extraRotation, Vector3.up), new Vector3(drawSize.x, 1f, drawSize.y));
			Graphics.DrawMesh(MeshPool.plane10, matrix, MatSingle, 0);
		}
	}

	public class Graphic_Single : Graphic
	{
		private Material mat;

		public override Material MatSingle => mat;

		public override void Init(string path, Shader shader, Vector2 drawSize, Color color)
		{
			base.Init(path, shader, drawSize, color);
			mat = new Material(shader) { name = path, mainTexture = ContentFinder<Texture2D>.Get(path) ?? ContentFinder<Texture2D>.Get(BaseContent.BadTexPath), color = color };
		}

		public override string ToString() => "Single(path=" + path + ")";
	}

	/// <summary>
	/// Takes every PNG in its folder, in name order, as one frame each.
	/// </summary>
	public class Graphic_Collection : Graphic
	{
		protected Graphic[] subGraphics;

		public override void Init(string path, Shader shader, Vector2 drawSize, Color color)
		{
			base.Init(path, shader, drawSize, color);
			List<Texture2D> textures = ContentFinder<Texture2D>.GetAllInFolder(path);
			if (textures.Count == 0)
			{
				Log.Error("Graphic_Collection: the folder " + path + " holds no texture.");
			}
			subGraphics = textures.Select(t => GraphicDatabase.Get<Graphic_Single>(path + "/" + t.name, shader, drawSize, color)).ToArray();
		}
	}

	public static class GraphicDatabase
	{
		private static readonly Dictionary<string, Graphic> allGraphics = new Dictionary<string, Graphic>();

		public static T Get<T>(string path, Shader shader, Vector2 drawSize, Color color) where T : Graphic, new() => (T)Get(typeof(T), path, shader, drawSize, color);

		public static Graphic Get(Type graphicClass, string path, Shader shader, Vector2 drawSize, Color color)
		{
			string key = graphicClass.FullName + "|" + path + "|" + shader?.name + "|" + drawSize + "|" + color;
			if (!allGraphics.TryGetValue(key, out Graphic graphic))
			{
				graphic = (Graphic)Activator.CreateInstance(graphicClass);
				graphic.Init(path, shader, drawSize, color);
				allGraphics[key] = graphic;
			}
			return graphic;
		}
	}

	public static class GhostUtility
	{
		public static Graphic GhostGraphicFor(Graphic baseGraphic, ThingDef thingDef, Color ghostCol) => GraphicDatabase.Get(baseGraphic.GetType(), baseGraphic.path, ShaderDatabase.Transparent, baseGraphic.drawSize, ghostCol);
	}

	/// <summary>
	/// Bars end in two meshes drawn; field edges are recorded cell lists.
	/// </summary>
	public static class GenDraw
	{
		public struct FillableBarRequest
		{
			public Vector3 center;
			public Vector2 size;
			public float fillPercent;
			public Material filledMat;
			public Material unfilledMat;
			public float margin;
			public Rot4 rotation;
		}

		public static readonly List<List<IntVec3>> FieldEdges = new List<List<IntVec3>>();

		public static void DrawFillableBar(FillableBarRequest r)
		{
			Quaternion q = Quaternion.AngleAxis(r.rotation.AsAngle, Vector3.up);
			Graphics.DrawMesh(MeshPool.plane10, Matrix4x4.TRS(r.center, q, new Vector3(r.size.x, 1f, r.size.y)), r.unfilledMat, 0);
			Vector2 filled = new Vector2((r.size.x - r.margin * 2f) * Mathf.Clamp01(r.fillPercent), r.size.y - r.margin * 2f);
			Graphics.DrawMesh(MeshPool.plane10, Matrix4x4.TRS(r.center + Vector3.up * 0.01f, q, new Vector3(filled.x, 1f, filled.y)), r.filledMat, 0);
		}

		public static void DrawFieldEdges(List<IntVec3> cells) => FieldEdges.Add(cells);
	}
}
