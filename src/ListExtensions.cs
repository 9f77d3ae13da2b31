using System.Collections.Generic;

public static class ListExtensions {
	/// <summary>
	/// Removes and returns the last item.
	/// </summary>
	public static T Pop<T>(this List<T> list) {
		T item = list[list.Count - 1];
		list.RemoveAt(list.Count - 1);
		return item;
	}
}
