// Part of the plain stand-in for the game host so that the mod can run here: saving to and loading from an XML file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace Verse
{
	public interface IExposable
	{
		void ExposeData();
	}

	public interface ILoadReferenceable
	{
		string GetUniqueLoadID();
	}

	public enum LoadSaveMode
	{
		Inactive,
		Saving,
		LoadingVars
	}

	public enum LookMode
	{
		Undefined,
		Reference
	}

	public class ScribeSaver
	{
		private XmlDocument doc;
		private string path;

		public void InitSaving(string filePath, string documentElementName)
		{
			path = filePath;
			doc = new XmlDocument();
			Scribe.curNode = doc.AppendChild(doc.CreateElement(documentElementName));
			Scribe.mode = LoadSaveMode.Saving;
		}

		public void WriteElement(string label, string value)
		{
			XmlElement el = doc.CreateElement(label);
			el.InnerText = value;
			Scribe.curNode.AppendChild(el);
		}

		public XmlNode EnterNode(string label) => Scribe.curNode = Scribe.curNode.AppendChild(doc.CreateElement(label));

		public void FinalizeSaving()
		{
			doc.Save(path);
			Scribe.mode = LoadSaveMode.Inactive;
		}
	}

	public class ScribeLoader
	{
		public void InitLoading(string filePath)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(filePath);
			Scribe.curNode = doc.DocumentElement;
			Scribe.mode = LoadSaveMode.LoadingVars;
		}

		public void FinalizeLoading() => Scribe.mode = LoadSaveMode.Inactive;
	}

	public static class Scribe
	{
		public static LoadSaveMode mode;
		public static XmlNode curNode;
		public static readonly ScribeSaver saver = new ScribeSaver();
		public static readonly ScribeLoader loader = new ScribeLoader();

		public static string ToText(object value)
		{
			switch (value)
			{
				case null: return "null";
				case Def def: return def.defName;
				case ILoadReferenceable refable: return refable.GetUniqueLoadID();
				case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
				default: return value.ToString();
			}
		}

		public static object FromText(string text, Type type, LookMode mode = LookMode.Undefined)
		{
			if (text == "null")
			{
				return null;
			}
			if (typeof(Def).IsAssignableFrom(type))
			{
				return DirectXmlLoader.GetDef(type, text);
			}
			if (mode == LookMode.Reference || typeof(ILoadReferenceable).IsAssignableFrom(type))
			{
				// References are resolved at once by searching the things listed on every map, so
				// only spawned things are found; the game instead resolves references in a later
				// cross-reference pass, after all variables have loaded.
				return Find.Maps.SelectMany(m => m.listerThings.AllThings).FirstOrDefault(t => t.GetUniqueLoadID() == text);
			}
			if (type.IsEnum)
			{
				return Enum.Parse(type, text);
			}
			return type == typeof(string) ? text : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
		}
	}

	public static class Scribe_Values
	{
		public static void Look<T>(ref T value, string label, T defaultValue = default(T), bool forceSave = false)
		{
			if (Scribe.mode == LoadSaveMode.Saving)
			{
				if (forceSave || !EqualityComparer<T>.Default.Equals(value, defaultValue))
				{
					Scribe.saver.WriteElement(label, Scribe.ToText(value));
				}
			}
			else if (Scribe.mode == LoadSaveMode.LoadingVars)
			{
				XmlNode node = Scribe.curNode[label];
				value = node == null ? defaultValue : (T)Scribe.FromText(node.InnerText, typeof(T));
			}
		}
	}

	public static class Scribe_Collections
	{
		public static void Look<T>(ref List<T> list, string label, LookMode lookMode = LookMode.Undefined, params object[] ctorArgs)
		{
			if (Scribe.mode == LoadSaveMode.Saving)
			{
				if (list == null)
				{
					return;
				}
				XmlNode parent = Scribe.curNode;
				Scribe.saver.EnterNode(label);
				foreach (T item in list)
				{
					Scribe.saver.WriteElement("li", Scribe.ToText(item));
				}
				Scribe.curNode = parent;
			}
			else if (Scribe.mode == LoadSaveMode.LoadingVars)
			{
				XmlNode node = Scribe.curNode[label];
				list = node?.ChildNodes.OfType<XmlElement>().Select(li => (T)Scribe.FromText(li.InnerText, typeof(T), lookMode)).Where(x => x != null).ToList();
			}
		}

		public static void Look<K, V>(ref Dictionary<K, V> dict, string label, LookMode keyLookMode = LookMode.Undefined, LookMode valueLookMode = LookMode.Undefined)
		{
			if (Scribe.mode == LoadSaveMode.Saving)
			{
				if (dict == null)
				{
					return;
				}
				XmlNode parent = Scribe.curNode;
				XmlNode dictNode = Scribe.saver.EnterNode(label);
				foreach (KeyValuePair<K, V> pair in dict)
				{
					Scribe.curNode = dictNode;
					Scribe.saver.EnterNode("li");
					Scribe.saver.WriteElement("key", Scribe.ToText(pair.Key));
					Scribe.saver.WriteElement("value", Scribe.ToText(pair.Value));
				}
				Scribe.curNode = parent;
			}
			else if (Scribe.mode == LoadSaveMode.LoadingVars)
			{
				XmlNode node = Scribe.curNode[label];
				dict = node?.ChildNodes.OfType<XmlElement>().ToDictionary(li => (K)Scribe.FromText(li["key"].InnerText, typeof(K), keyLookMode), li => (V)Scribe.FromText(li["value"].InnerText, typeof(V), valueLookMode));
			}
		}
	}
}
