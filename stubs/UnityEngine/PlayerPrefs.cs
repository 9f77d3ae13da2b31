// Stand-in for Unity's PlayerPrefs (UnityEngine): typed key/values kept in a text file (one "type<TAB>key<TAB>value" a line),
// read on first use and written on Save. The file is PlayerPrefs.filePath, else the "prefs" setting, else nothing is written.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, object> values;
		static string file;

		// Setting the path drops what is in memory and reads that file.
		public static string filePath
		{
			get
			{
				string path;
				return file ?? (PlayerLoop.settings.TryGetValue("prefs", out path) ? path : null);
			}
			set
			{
				file = value;
				values = null;
			}
		}

		static Dictionary<string, object> Values
		{
			get
			{
				if (values == null) {
					values = new Dictionary<string, object>();
					string path = filePath;
					if (path != null && File.Exists(path)) {
						foreach (string line in File.ReadAllLines(path)) Read(line);
					}
				}
				return values;
			}
		}

		static void Read(string line)
		{
			string[] p = line.Split('\t');
			if (p.Length != 3) return;
			string key = Unescape(p[1]);
			string v = Unescape(p[2]);
			if (p[0] == "i") values[key] = int.Parse(v, CultureInfo.InvariantCulture);
			else if (p[0] == "f") values[key] = float.Parse(v, CultureInfo.InvariantCulture);
			else values[key] = v;
		}

		static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }

		static string Unescape(string s)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++) {
				char c = s[i];
				if (c == '\\' && i + 1 < s.Length) {
					char n = s[++i];
					sb.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n);
				} else {
					sb.Append(c);
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Writes to disk only when called, and writes nothing when there is no path, unlike Unity,
		/// which also saves the prefs by itself when the application quits.
		/// </summary>
		public static void Save()
		{
			string path = filePath;
			if (path == null) return;
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, object> kv in Values) {
				string type = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
				string v = kv.Value is float ? ((float)kv.Value).ToString("R", CultureInfo.InvariantCulture) : System.Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
				sb.Append(type).Append('\t').Append(Escape(kv.Key)).Append('\t').Append(Escape(v)).Append('\n');
			}
			string dir = Path.GetDirectoryName(Path.GetFullPath(path));
			if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
			File.WriteAllText(path, sb.ToString());
		}

		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { Values.Remove(key); }
		public static void DeleteAll() { Values.Clear(); }

		public static void SetInt(string key, int value) { Values[key] = value; }
		public static void SetFloat(string key, float value) { Values[key] = value; }
		public static void SetString(string key, string value) { Values[key] = value ?? ""; }

		// A key of another type reads as the default.
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static string GetString(string key) { return GetString(key, ""); }

		public static int GetInt(string key, int defaultValue)
		{
			object v;
			return Values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue;
		}

		public static float GetFloat(string key, float defaultValue)
		{
			object v;
			return Values.TryGetValue(key, out v) && v is float ? (float)v : defaultValue;
		}

		public static string GetString(string key, string defaultValue)
		{
			object v;
			return Values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue;
		}
	}
}
