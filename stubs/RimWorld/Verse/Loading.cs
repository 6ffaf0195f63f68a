// Part of the plain stand-in for the game host so that the mod can run here: loading mods, defs, texts and textures.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml;
using RimWorld;
using UnityEngine;

namespace Verse
{
	[AttributeUsage(AttributeTargets.Class)]
	public class StaticConstructorOnStartup : Attribute
	{
	}

	public class ModContentPack
	{
		public readonly string RootDir;
		public readonly string Name;
		public readonly List<Assembly> assemblies;

		public ModContentPack(string rootDir, string name, params Assembly[] assemblies)
		{
			RootDir = rootDir;
			Name = name;
			this.assemblies = assemblies.ToList();
		}
	}

	public abstract class Mod
	{
		private readonly ModContentPack intContent;
		private ModSettings modSettings;

		public Mod(ModContentPack content)
		{
			intContent = content;
		}

		private string SettingsPath(Type t) => Path.Combine(GenFilePaths.ConfigFolderPath, "Mod_" + intContent.Name + "_" + t.Name + ".xml");

		public T GetSettings<T>() where T : ModSettings, new()
		{
			if (modSettings == null)
			{
				T settings = new T();
				string path = SettingsPath(typeof(T));
				if (File.Exists(path))
				{
					Scribe.loader.InitLoading(path);
					settings.ExposeData();
					Scribe.loader.FinalizeLoading();
				}
				modSettings = settings;
			}
			return (T)modSettings;
		}

		public void WriteSettings()
		{
			if (modSettings != null)
			{
				Directory.CreateDirectory(GenFilePaths.ConfigFolderPath);
				Scribe.saver.InitSaving(SettingsPath(modSettings.GetType()), "SettingsBlock");
				modSettings.ExposeData();
				Scribe.saver.FinalizeSaving();
			}
		}

		public virtual void DoSettingsWindowContents(Rect inRect)
		{
		}

		public virtual string SettingsCategory() => "";
	}

	public abstract class ModSettings : IExposable
	{
		public virtual void ExposeData()
		{
		}
	}

	public static class GenFilePaths
	{
		/// <summary>
		/// Settings are kept under the system temp folder here, while the game keeps them in its
		/// own user config folder.
		/// </summary>
		public static string ConfigFolderPath = Path.Combine(Path.GetTempPath(), "LostForestHost", "Config");

		public static string CoreFolderPath => Path.Combine(Path.GetDirectoryName(new Uri(typeof(Def).Assembly.CodeBase).LocalPath), "Core");
	}

	public static class GenTypes
	{
		public static readonly List<Assembly> Assemblies = new List<Assembly> { typeof(Def).Assembly };
		private static Dictionary<string, Type> byName;

		public static IEnumerable<Type> AllTypes => Assemblies.SelectMany(a => a.GetTypes());

		public static Type GetTypeInAnyAssembly(string name)
		{
			if (byName == null)
			{
				byName = new Dictionary<string, Type>();
				foreach (Type t in AllTypes)
				{
					if (!byName.ContainsKey(t.Name))
					{
						byName[t.Name] = t;
					}
					byName[t.FullName] = t;
				}
			}
			return byName.TryGetValue(name, out Type type) ? type : null;
		}

		public static void AddAssembly(Assembly assembly)
		{
			if (!Assemblies.Contains(assembly))
			{
				Assemblies.Add(assembly);
				byName = null;
			}
		}
	}

	/// <summary>
	/// The host's start: loads Core's defs and each mod's defs, binds the DefOf classes, builds each Mod and runs the
	/// static constructors marked for startup.
	/// </summary>
	public static class LoadedModManager
	{
		public static readonly List<ModContentPack> RunningMods = new List<ModContentPack>();
		private static readonly List<Mod> runningModClasses = new List<Mod>();

		public static IEnumerable<Mod> ModHandles => runningModClasses;

		public static T GetMod<T>() where T : Mod => runningModClasses.OfType<T>().FirstOrDefault();

		public static void LoadAllActiveMods(params ModContentPack[] mods)
		{
			RunningMods.AddRange(mods);
			foreach (ModContentPack mod in mods)
			{
				mod.assemblies.ForEach(GenTypes.AddAssembly);
			}
			List<string> folders = new List<string> { GenFilePaths.CoreFolderPath };
			folders.AddRange(mods.Select(m => m.RootDir));
			foreach (string folder in folders)
			{
				string defsDir = Path.Combine(folder, "Defs");
				if (Directory.Exists(defsDir))
				{
					foreach (string file in Directory.GetFiles(defsDir, "*.xml", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
					{
						DirectXmlLoader.LoadDefs(file);
					}
				}
				// Only English keyed texts are loaded here, whatever language the game would have
				// chosen.
				LanguageDatabase.LoadKeyed(Path.Combine(folder, "Languages", "English", "Keyed"));
			}
			DirectXmlLoader.ResolveAll();
			foreach (Type t in GenTypes.AllTypes.Where(t => t.IsDefined(typeof(DefOf), false)))
			{
				DefOfHelper.BindDefsFor(t);
			}
			foreach (ModContentPack mod in mods)
			{
				foreach (Type t in mod.assemblies.SelectMany(a => a.GetTypes()).Where(t => !t.IsAbstract && typeof(Mod).IsAssignableFrom(t)))
				{
					runningModClasses.Add((Mod)Activator.CreateInstance(t, mod));
				}
			}
			foreach (Type t in GenTypes.AllTypes.Where(t => t.IsDefined(typeof(StaticConstructorOnStartup), false)))
			{
				RuntimeHelpers.RunClassConstructor(t.TypeHandle);
			}
		}
	}

	public static class DefOfHelper
	{
		public static void BindDefsFor(Type type)
		{
			foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public))
			{
				Def def = DirectXmlLoader.GetDef(field.FieldType, field.Name, false);
				if (def == null)
				{
					Log.Error(type.Name + "." + field.Name + ": no " + field.FieldType.Name + " of this name among " + DirectXmlLoader.CountOf(field.FieldType) + ".");
				}
				else
				{
					field.SetValue(null, def);
				}
			}
		}
	}

	/// <summary>
	/// Reads defs from XML: each child element of Defs is a def of the class it names (or of its Class attribute),
	/// and its child elements fill public fields by name. Def references are resolved after every file is read.
	/// </summary>
	public static class DirectXmlLoader
	{
		private static readonly List<Action> resolvers = new List<Action>();

		public static void LoadDefs(string file)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(file);
			foreach (XmlNode node in doc.DocumentElement.ChildNodes)
			{
				if (node.NodeType != XmlNodeType.Element)
				{
					continue;
				}
				// Only the Class attribute of a def node is read here, so Name, ParentName and
				// Abstract do nothing. The game uses those attributes for def inheritance, and
				// here an abstract def is loaded like any other.
				Type type = ClassOf(node, null);
				if (type == null || !typeof(Def).IsAssignableFrom(type))
				{
					Log.Error(file + ": " + node.Name + " is no def class.");
					continue;
				}
				Def def = (Def)Activator.CreateInstance(type);
				Fill(def, node);
				for (Type t = type; t != typeof(object); t = t.BaseType)
				{
					typeof(DefDatabase<>).MakeGenericType(t).GetMethod("Add").Invoke(null, new object[] { def });
				}
			}
		}

		public static void ResolveAll()
		{
			foreach (Action resolve in resolvers)
			{
				resolve();
			}
			resolvers.Clear();
		}

		public static Def GetDef(Type type, string defName, bool errorOnFail = true)
		{
			Def def = (Def)typeof(DefDatabase<>).MakeGenericType(type).GetMethod("GetNamedSilentFail").Invoke(null, new object[] { defName });
			if (def == null && errorOnFail)
			{
				Log.Error("A def refers to the " + type.Name + " " + defName + ", which is not loaded.");
			}
			return def;
		}

		public static int CountOf(Type type) => ((IList)typeof(DefDatabase<>).MakeGenericType(type).GetProperty("AllDefsListForReading").GetValue(null)).Count;

		private static Type ClassOf(XmlNode node, Type fallback)
		{
			string cls = node.Attributes?["Class"]?.Value;
			return cls != null ? GenTypes.GetTypeInAnyAssembly(cls) : fallback ?? GenTypes.GetTypeInAnyAssembly(node.Name);
		}

		private static void Fill(object obj, XmlNode node)
		{
			foreach (XmlNode child in node.ChildNodes)
			{
				if (child.NodeType != XmlNodeType.Element)
				{
					continue;
				}
				FieldInfo field = obj.GetType().GetField(child.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
				if (field == null)
				{
					Log.Error(obj.GetType().Name + " has no field " + child.Name + ".");
					continue;
				}
				if (typeof(Def).IsAssignableFrom(field.FieldType))
				{
					string name = child.InnerText.Trim();
					resolvers.Add(() => field.SetValue(obj, GetDef(field.FieldType, name)));
				}
				else
				{
					field.SetValue(obj, Read(child, field.FieldType));
				}
			}
		}

		private static object Read(XmlNode node, Type type)
		{
			type = ClassOf(node, type);
			string text = node.InnerText.Trim();
			if (type == typeof(string))
			{
				return node.InnerText;
			}
			if (type == typeof(Type))
			{
				return GenTypes.GetTypeInAnyAssembly(text);
			}
			if (type.IsEnum)
			{
				return Enum.Parse(type, text);
			}
			if (type.IsPrimitive)
			{
				return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
			}
			if (type == typeof(Vector2) || type == typeof(Vector3) || type == typeof(Color))
			{
				float[] v = text.Trim('(', ')', 'R', 'G', 'B', 'A').Split(',').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
				if (type == typeof(Vector2))
				{
					return new Vector2(v[0], v[1]);
				}
				return type == typeof(Vector3) ? (object)new Vector3(v[0], v[1], v[2]) : new Color(v[0], v[1], v[2], v.Length > 3 ? v[3] : 1f);
			}
			if (type == typeof(IntRange) || type == typeof(FloatRange))
			{
				string[] parts = text.Split('~');
				string max = parts.Length > 1 ? parts[1] : parts[0];
				if (type == typeof(IntRange))
				{
					return new IntRange(int.Parse(parts[0], CultureInfo.InvariantCulture), int.Parse(max, CultureInfo.InvariantCulture));
				}
				return new FloatRange(float.Parse(parts[0], CultureInfo.InvariantCulture), float.Parse(max, CultureInfo.InvariantCulture));
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				Type elem = type.GetGenericArguments()[0];
				IList list = (IList)Activator.CreateInstance(type);
				List<XmlNode> items = node.ChildNodes.OfType<XmlNode>().Where(n => n.NodeType == XmlNodeType.Element).ToList();
				if (typeof(Def).IsAssignableFrom(elem))
				{
					resolvers.Add(() => items.ForEach(li => list.Add(GetDef(elem, li.InnerText.Trim()))));
				}
				else
				{
					items.ForEach(li => list.Add(Read(li, elem)));
				}
				return list;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
			{
				Type[] args = type.GetGenericArguments();
				IDictionary dict = (IDictionary)Activator.CreateInstance(type);
				foreach (XmlNode li in node.ChildNodes.OfType<XmlNode>().Where(n => n.NodeType == XmlNodeType.Element))
				{
					XmlNode keyNode = li["key"];
					XmlNode valueNode = li["value"];
					resolvers.Add(() => dict[ReadOrResolve(keyNode, args[0])] = ReadOrResolve(valueNode, args[1]));
				}
				return dict;
			}
			object obj = Activator.CreateInstance(type, true);
			Fill(obj, node);
			return obj;
		}

		private static object ReadOrResolve(XmlNode node, Type type) => typeof(Def).IsAssignableFrom(type) ? GetDef(type, node.InnerText.Trim()) : Read(node, type);
	}

	/// <summary>
	/// Keyed texts from Languages/English/Keyed/*.xml; a key with no text yields the key with its arguments in parentheses.
	/// </summary>
	public static class LanguageDatabase
	{
		public static readonly Dictionary<string, string> keyed = new Dictionary<string, string>();

		public static void LoadKeyed(string folder)
		{
			if (!Directory.Exists(folder))
			{
				return;
			}
			foreach (string file in Directory.GetFiles(folder, "*.xml"))
			{
				XmlDocument doc = new XmlDocument();
				doc.Load(file);
				foreach (XmlNode node in doc.DocumentElement.ChildNodes.OfType<XmlElement>())
				{
					keyed[node.Name] = node.InnerText;
				}
			}
		}
	}

	public static class Translator
	{
		public static string Translate(this string key) => Translate(key, new object[0]);

		public static string Translate(this string key, params object[] args)
		{
			string[] texts = args.Select(a => a is Thing t ? t.LabelShort : a?.ToString()).ToArray();
			if (LanguageDatabase.keyed.TryGetValue(key, out string text))
			{
				return string.Format(CultureInfo.InvariantCulture, text, texts);
			}
			return texts.Length == 0 ? key : key + "(" + string.Join(", ", texts) + ")";
		}
	}

	public static class BaseContent
	{
		public const string BadTexPath = "UI/Misc/BadTexture";

		public static Graphic BadGraphic => GraphicDatabase.Get<Graphic_Single>(BadTexPath, ShaderDatabase.Transparent, Vector2.one, Color.white);
	}

	/// <summary>
	/// Finds Textures/&lt;path&gt;.png under a loaded mod or Core.
	/// </summary>
	public static class ContentFinder<T> where T : class
	{
		private static readonly Dictionary<string, Texture2D> cache = new Dictionary<string, Texture2D>();

		public static T Get(string itemPath, bool reportFailure = true)
		{
			if (!cache.TryGetValue(itemPath, out Texture2D tex))
			{
				// Here the first running mod that has the file wins, and Core is searched last.
				// The game searches its running mods from the last loaded to the first, so a later
				// mod overrides an earlier one.
				string file = TextureFolders().Select(f => Path.Combine(f, itemPath + ".png")).FirstOrDefault(File.Exists);
				tex = file == null ? null : new Texture2D(Path.GetFileName(itemPath), file);
				cache[itemPath] = tex;
			}
			if (tex == null && reportFailure)
			{
				Log.Error("ContentFinder<" + typeof(T).Name + ">: nothing at " + itemPath + ".");
			}
			// Only .png files are looked up and the result is cast to T, so any T that this
			// Texture2D is not gives null. The game also finds sounds and other content this way.
			return tex as T;
		}

		public static List<T> GetAllInFolder(string folderPath)
		{
			string dir = TextureFolders().Select(f => Path.Combine(f, folderPath)).FirstOrDefault(Directory.Exists);
			if (dir == null)
			{
				return new List<T>();
			}
			return Directory.GetFiles(dir, "*.png").OrderBy(f => f, StringComparer.Ordinal).Select(f => Get(folderPath + "/" + Path.GetFileNameWithoutExtension(f))).ToList();
		}

		private static IEnumerable<string> TextureFolders()
		{
			foreach (ModContentPack mod in LoadedModManager.RunningMods)
			{
				yield return Path.Combine(mod.RootDir, "Textures");
			}
			yield return Path.Combine(GenFilePaths.CoreFolderPath, "Textures");
		}
	}
}
