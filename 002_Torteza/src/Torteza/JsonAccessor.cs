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
		/// MiniJSONの数値(long/double)はint/float/doubleに変換する(小数は切り捨て).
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
			if ((value is long || value is double) && (typeof(T) == typeof(int) || typeof(T) == typeof(float) || typeof(T) == typeof(double) || typeof(T) == typeof(long)))
			{
				double number = Convert.ToDouble(value);
				if (typeof(T) == typeof(int) || typeof(T) == typeof(long))
				{
					number = Math.Truncate(number);
					if (number < (typeof(T) == typeof(int) ? int.MinValue : long.MinValue) || number > (typeof(T) == typeof(int) ? int.MaxValue : long.MaxValue))
					{
						return def;
					}
				}
				return (T)Convert.ChangeType(number, typeof(T));
			}
			return def;
		}
	}
}
