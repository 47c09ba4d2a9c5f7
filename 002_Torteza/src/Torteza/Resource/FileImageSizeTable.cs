/*
 * Keeps the width and height of each image path in a static table, stored as imagesize.json in the
 * resource cache. Every public call first loads the file if the table is not loaded yet. AddSize
 * and PartialMatchDel change the table only in memory; Save writes the whole table back.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Torteza.Net;
using MiniJSON;

namespace Torteza.Resource
{
	/// <summary>
	/// 遅延ロードの画像処理で落ちないようにするために、全部の画像の大きさを最初に取得しておいて記録する.
	/// </summary>
	public class FileImageSizeTable
	{
		/// <summary>
		/// Null until first use; LoadTableInfo then replaces it with a new table.
		/// </summary>
		static Dictionary<string, Vector2> table = null;

		/// <summary>
		/// ロードしないで、登録されていたらサイズを取得する.
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		public static Vector2 GetSize(string path)
		{
			if (table == null)
			{
				LoadTableInfo();
			}

			if (table.ContainsKey(path))
			{
				return table[path];
			}
			// An unknown path gives Vector2.zero, and the loaders' CreateImageTexture returns null
			// for a zero size.
			return Vector2.zero;
		}

		/// <summary>
		/// 画像を先に使う場合に保存しておく.
		/// </summary>
		/// <param name="path"></param>
		/// <param name="size"></param>
		public static void AddSize(string path, Vector2 size)
		{
			if (table == null)
			{
				LoadTableInfo();
			}

			if (table.ContainsKey(path))
			{
				// A path already present is replaced rather than added twice.
				table.Remove(path);
			}
			table.Add(path, size);
		}

		/// <summary>
		/// 含む文字列で一致しているテーブルを削除する。例えば「tqs3」で「data/guiimage/act/tqs3に該当する物を削除する.
		/// </summary>
		/// <param name="path"></param>
		public static void PartialMatchDel(string path)
		{
			if (table == null)
			{
				LoadTableInfo();
			}

			// The keys are copied first because entries cannot be removed while the dictionary
			// itself is being enumerated.
			List<string> delKeys = new List<string>(table.Keys);

			foreach (string key in delKeys)
			{
				if (key.Contains(path))
				{
					table.Remove(key);
				}
			}
		}

		/// <summary>
		/// テーブル情報を保存する.
		/// </summary>
		public static void Save()
		{
			if (table == null)
			{
				LoadTableInfo();
			}

			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			if (table != null)
			{
				// The JSON is built by hand: each key maps to an object with "x" and "y", which
				// LoadTableInfo reads back.
				sb.Append("{\n");
				int count = 0;
				foreach (KeyValuePair<string, Vector2> pair in table)
				{
					if (count > 0)
					{
						sb.Append(",\n");
					}
					sb.Append("\"");
					sb.Append(pair.Key);
					sb.Append("\"");
					sb.Append(":{");
					sb.Append("\"x\":");
					sb.Append(pair.Value.x);
					sb.Append(",");
					sb.Append("\"y\":");
					sb.Append(pair.Value.y);
					sb.Append("}");
					count++;
				}
				sb.Append("\n}");
			}
			string json = sb.ToString();

			// 保存処理.
			string saveFilename = GetFilePath();
			// The old file is deleted first; a failure while writing is ignored, and the table
			// then exists only in memory.
			if (System.IO.File.Exists(saveFilename))
			{
				System.IO.File.Delete(saveFilename);
			}

			try
			{
				// テキストとして保存
				System.IO.FileStream fs = System.IO.File.Create(saveFilename);
				System.IO.StreamWriter sw = new System.IO.StreamWriter(fs);
				sw.Write(json);
				sw.Close();
				fs.Close();
			}
			catch (System.Exception)
			{
			}
		}

		/// <summary>
		/// テーブル情報をロードする
		/// </summary>
		static void LoadTableInfo()
		{
			table = new Dictionary<string, Vector2>();

			// サイズテーブルをシリアライズして保存した文字列をロードしてきて判定.
			string loadFilename = GetFilePath();
			if (System.IO.File.Exists(loadFilename))
			{
				// ファイルから文字列を読み込む.
				string fileText = System.IO.File.ReadAllText(loadFilename, System.Text.Encoding.UTF8);
				object decoded = Json.Deserialize(fileText);
				var dataDic = decoded as IDictionary;
				// Values that are not objects are skipped; a missing file or text that is not a
				// JSON object leaves the table empty.
				if (dataDic != null)
				{
					foreach (var key in dataDic.Keys)
					{
						string keyStr = key.ToString();
						IDictionary pointData = dataDic[keyStr] as IDictionary;
						if (pointData != null)
						{
							Vector2 vec = new Vector2(JsonAccessor.TryGetValueJ(pointData, "x", 0), JsonAccessor.TryGetValueJ(pointData, "y", 0));
							table.Add(keyStr, vec);
						}
					}
				}
			}
		}

		static string GetFilePath()
		{
			return ResourceManager.GetCachePath() + "imagesize.json";
		}
	}
}
