using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Registry of one data table per model type. LoadFromData reads the TextAsset Data/<name>: a
/// comma-separated table whose header row names the public fields of T. Each later row becomes one
/// T, in row order. Cells are taken as written: "" (two quote marks), '^' for a comma, '|' between
/// list items and spaces between tags are left for the models to read. An empty cell keeps the
/// field's default, and enum cells are parsed by name.
/// </summary>
public class BaseModel<T> where T : BaseModel<T>, new()
{
	public const string DATA_PATH = "Data/";

	private static List<T> rows = new List<T>();

	/// <summary>
	/// Index by field name, then field value. Each field's index is built on its first lookup and
	/// keeps the first row holding each value; "id" is built at load.
	/// </summary>
	protected static Dictionary<string, Dictionary<object, T>> cache = new Dictionary<string, Dictionary<object, T>>();

	/// <summary>
	/// Every row, in table order.
	/// </summary>
	public static IEnumerable<T> All
	{
		get { return rows; }
	}

	/// <summary>
	/// Replaces whatever was loaded before for this type.
	/// </summary>
	public static void LoadFromData(string name)
	{
		TextAsset asset = Resources.Load<TextAsset>(DATA_PATH + name);
		if (asset == null) throw new FutileException("NO DATA TABLE NAMED " + name);

		rows = new List<T>();
		cache = new Dictionary<string, Dictionary<object, T>>();

		FieldInfo[] fields = null;
		foreach (string line in asset.text.Split('\n'))
		{
			string row = line.TrimEnd('\r');
			if (row == string.Empty) continue;

			string[] cells = row.Split(',');
			if (fields == null)
			{
				fields = new FieldInfo[cells.Length];
				for (int i = 0; i < cells.Length; i++)
				{
					fields[i] = FieldFor(cells[i].Trim());
				}
				continue;
			}

			T model = new T();
			for (int i = 0; i < cells.Length && i < fields.Length; i++)
			{
				if (cells[i] == string.Empty) continue;
				fields[i].SetValue(model, Parse(cells[i], fields[i].FieldType));
			}
			model.OnCreationComplete();
			rows.Add(model);
		}

		IndexFor("id");
	}

	public virtual void OnCreationComplete()
	{
	}

	/// <summary>
	/// Null for an unknown id.
	/// </summary>
	public static T Find(int id)
	{
		T model;
		IndexFor("id").TryGetValue(id, out model);
		return model;
	}

	public static bool ContainsId(int id)
	{
		return IndexFor("id").ContainsKey(id);
	}

	/// <summary>
	/// The first row whose field equals value, the same instance on every call; null when none
	/// does.
	/// </summary>
	public static T FindByProperty(string field, object value)
	{
		T model = null;
		if (value != null) IndexFor(field).TryGetValue(value, out model);
		return model;
	}

	/// <summary>
	/// Every row whose field equals value, in table order.
	/// </summary>
	public static List<T> FindAllByProperty(string field, object value)
	{
		FieldInfo info = FieldFor(field);
		List<T> found = new List<T>();
		foreach (T model in rows)
		{
			if (Equals(info.GetValue(model), value)) found.Add(model);
		}
		return found;
	}

	private static Dictionary<object, T> IndexFor(string field)
	{
		Dictionary<object, T> index;
		if (cache.TryGetValue(field, out index)) return index;

		FieldInfo info = FieldFor(field);
		index = new Dictionary<object, T>();
		foreach (T model in rows)
		{
			object value = info.GetValue(model);
			if (value != null && !index.ContainsKey(value)) index.Add(value, model);
		}
		cache[field] = index;
		return index;
	}

	private static FieldInfo FieldFor(string field)
	{
		FieldInfo info = typeof(T).GetField(field, BindingFlags.Public | BindingFlags.Instance);
		if (info == null) throw new FutileException("NO FIELD " + field + " IN " + typeof(T).Name);
		return info;
	}

	private static object Parse(string cell, Type type)
	{
		if (type == typeof(string)) return cell;
		if (type.IsEnum) return Enum.Parse(type, cell);
		if (type == typeof(bool)) return bool.Parse(cell);
		return Convert.ChangeType(cell, type, CultureInfo.InvariantCulture);
	}
}
