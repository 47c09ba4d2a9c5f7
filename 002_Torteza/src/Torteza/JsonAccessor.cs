/*
 * Reads one typed value from a MiniJSON dictionary, falling back to the caller's default.
 */
using System;
using System.Collections;

namespace Torteza
{
	/// <summary>
	/// MiniJSONで読んだ辞書から値を取り出す.
	/// </summary>
	public static class JsonAccessor
	{
		/// <summary>
		/// キーの値を型Tで返す. キーが無い、型が合わない場合はdefを返す(例外は投げない).
		/// MiniJSONの数値(long/double)はintに変換する(小数は切り捨て).
		/// </summary>
		public static T TryGetValueJ<T>(IDictionary json, string key, T def)
		{
			if (json == null || key == null || !json.Contains(key))
			{
				return def;
			}
			object value = json[key];
			if (value is T)
			{
				return (T)value;
			}
			if ((value is long || value is double) && typeof(T) == typeof(int))
			{
				// Example: 3.9 gives 3, -3.9 gives -3, and 3e10 is out of int range, so it returns
				// def.
				double number = Math.Truncate(Convert.ToDouble(value));
				if (number < int.MinValue || number > int.MaxValue)
				{
					return def;
				}
				return (T)(object)(int)number;
			}
			return def;
		}
	}
}
