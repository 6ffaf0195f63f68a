// Part of the plain stand-in for the engine (UnityEngine) so that the mod can run here: textures, materials, drawing.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		public string name;

		public override string ToString() => name ?? GetType().Name;
	}

	public class Texture : Object
	{
	}

	/// <summary>
	/// A texture known by its file path; the stand-in never decodes the image.
	/// </summary>
	public class Texture2D : Texture
	{
		public string filePath;
		public Color color = Color.white;

		public Texture2D(string name, string filePath = null)
		{
			this.name = name;
			this.filePath = filePath;
		}
	}

	public class Shader : Object
	{
		public Shader(string name)
		{
			this.name = name;
		}
	}

	public class Material : Object
	{
		public Shader shader;
		public Texture mainTexture;
		public Color color = Color.white;

		public Material(Shader shader)
		{
			this.shader = shader;
		}
	}

	public class MaterialPropertyBlock
	{
		public readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();

		public void SetColor(int nameID, Color value) => colors[nameID] = value;
	}

	public class Mesh : Object
	{
	}

	public class Camera : Object
	{
	}

	public enum ScaleMode
	{
		StretchToFill,
		ScaleAndCrop
	}

	public enum TextAnchor
	{
		UpperLeft,
		MiddleCenter
	}

	/// <summary>
	/// Records every mesh drawn: its material, matrix and layer (and the colour of a property block).
	/// </summary>
	public static class Graphics
	{
		public class DrawCall
		{
			public Mesh mesh;
			public Matrix4x4 matrix;
			public Material material;
			public int layer;
			public MaterialPropertyBlock properties;
		}

		public static readonly List<DrawCall> Drawn = new List<DrawCall>();

		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) => DrawMesh(mesh, matrix, material, layer, null, 0, null);

		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex) => DrawMesh(mesh, matrix, material, layer, camera, submeshIndex, null);

		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex, MaterialPropertyBlock properties)
		{
			Drawn.Add(new DrawCall { mesh = mesh, matrix = matrix, material = material, layer = layer, properties = properties });
		}
	}

	/// <summary>
	/// Records every texture drawn on the screen with its rectangle.
	/// </summary>
	public static class GUI
	{
		public static readonly List<KeyValuePair<Rect, Texture>> DrawnTextures = new List<KeyValuePair<Rect, Texture>>();

		public static void DrawTexture(Rect position, Texture image) => DrawTexture(position, image, ScaleMode.StretchToFill, true);

		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend)
		{
			DrawnTextures.Add(new KeyValuePair<Rect, Texture>(position, image));
		}
	}
}
