/*
 * Keeps a table of hash, update time and size in MB for each file, read from a JSON list in the
 * resource cache, and works out which files the server has newer copies of. Initialize loads the
 * saved list into the current table. UpdateFileList then fetches the server list and holds back
 * any loader that arrives while that fetch is pending. On success the list is saved as a temporary
 * file and parsed into a pending table, changed or new keys are marked as updated, and the held
 * loaders start. As each loader finishes a file, RemoveUpdatedFile moves that key's entry from the
 * pending table into the current one and rewrites the saved list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;
using Torteza.Net;
using MiniJSON;

namespace Torteza.Resource
{
	/// <summary>
	/// データのMD5値テーブル.
	/// </summary>
	public class FileDownLoadInfoList
	{
		/// <summary>
		/// Name of the saved current list in the cache folder, and also of the file fetched from
		/// the server's platform folder.
		/// </summary>
		const string LIST_FILE_NAME = "download_files.json";
		/// <summary>
		/// Holds the newly fetched server list while its entries are taken over one by one; it is
		/// deleted at start-up and whenever no queued loader starts.
		/// </summary>
		const string TEMP_FILE_NAME = "download_files_temp.json";

		/// <summary>
		/// Used to send calls to the main web view; Initialize sets it, so Initialize must run
		/// before UpdateFileList or StartCacheLoaders.
		/// </summary>
		static Gui.LayoutManager lm;

		/// <summary>
		/// Webサーバーからダウンロードしたファイル別情報.
		/// </summary>
		static Dictionary<string, FileInfo> downloadFileInfo = new Dictionary<string, FileInfo>();

		/// <summary>
		/// リスト更新の際に一時作成する新リストのファイル別情報.
		/// </summary>
		static Dictionary<string, FileInfo> tempFileInfo = new Dictionary<string, FileInfo>();

		/// <summary>
		/// ファイル名を指定して更新対象かどうか取得できるリスト.
		/// </summary>
		static Dictionary<string, bool> updateFileInfo = new Dictionary<string, bool>();

		/// <summary>
		/// リストファイルのダウンロード中かどうか.
		/// </summary>
		static bool isDownloadingFileList = false;

		/// <summary>
		/// リストファイルの通信リクエストオブジェクトを受けとる変数.
		/// </summary>
		static IHttpData listData = null;

		/// <summary>
		/// ダウンロード対象ローダーのリスト.
		/// </summary>
		static List<FileDownLoader> cacheLoaderList = new List<FileDownLoader>();

		/// <summary>
		/// リストはキャッシュに保存されているかどうか.
		/// </summary>
		static bool hasListInCache = false;

		/// <summary>
		/// 初期化
		/// </summary>
		public static void Initialize()
		{
			lm = Gui.LayoutManager.GetInstance();

			// 必要のない一時ファイルを削除.
			DeleteTemp();

			// キャッシュからリスト情報をロード.
			if (ResourceManager.ExistsCache(LIST_FILE_NAME))
			{
				// The flag is set before the load, so this first load marks nothing as updated and
				// every saved entry is taken as current.
				hasListInCache = true;
				LoadFileInfoFromCache(true, false);
			}
		}

		/// <summary>
		/// 一時ファイル削除.
		/// </summary>
		public static void DeleteTemp()
		{
			if (ResourceManager.ExistsCache(TEMP_FILE_NAME))
			{
				ResourceManager.DeleteCache(TEMP_FILE_NAME);
			}
		}

		/// <summary>
		/// ファイル名を指定して、更新対象かどうかを返す.
		/// </summary>
		public static bool isUpdatedFile(string fileName)
		{
			// Only presence counts; every value stored in the update set is true.
			return updateFileInfo.ContainsKey(fileName);
		}

		/// <summary>
		/// 更新対象済から削除.
		/// </summary>
		public static void RemoveUpdatedFile(string fileName)
		{
			string key = fileName;
			if (updateFileInfo.ContainsKey(key))
			{
				// Once a file is no longer pending, its entry from the fetched list replaces the
				// current one and the saved list is rewritten at once, so each finished file is
				// recorded on its own. A name with no pending entry is only dropped from the
				// update set.
				updateFileInfo.Remove(key);

				// この時点でダウンロード済かどうかのリストファイルを作成.
				if (tempFileInfo.ContainsKey(key))
				{
					if (downloadFileInfo.ContainsKey(key))
					{
						downloadFileInfo.Remove(key);
					}
					downloadFileInfo.Add(key, tempFileInfo[key]);
					RemakeInfoFile();
					tempFileInfo.Remove(fileName);
				}
			}
		}

		public static void UpdateFileList(FileDownLoader _startLoader)
		{
			// While the list fetch is pending, loaders are only queued; they all start together
			// once it succeeds or fails.
			if (isDownloadingFileList)
			{
				// The same loader can be queued twice if called twice; each copy is started from
				// StartCacheLoaders. A null loader is not queued, as below.
				if (_startLoader != null)
				{
					cacheLoaderList.Add(_startLoader);
				}
			}
			else
			{
				cacheLoaderList.Clear();
				// The URL is the native data base URL, the platform folder name and the list file
				// name, joined with '/'.
				string url = AppConfig.ResourceNativeDataURL + "/" + AppConfig.GetPlatformFolderName() + "/" + LIST_FILE_NAME;
				listData = Http.Request(url, null, null, OnListSuccess, null, OnListError, true);

				if (_startLoader != null)
				{
					cacheLoaderList.Add(_startLoader);
				}

				// webpartにstartCheckDownloadを送る.
				lm.CallWebPartsJavaScript(Gui.WebView.WEBVIEW_MAIN, "startCheckDownload()", -0.1f);

				// フラグ管理.
				isDownloadingFileList = true;
			}
		}

		/// <summary>
		/// The fetched bytes are saved as the temporary list, on disk and in the storage cache
		/// index, before parsing, because LoadFileInfoFromCache reads the list back from the cache
		/// path.
		/// </summary>
		static void OnListSuccess(IHttpData httpObj)
		{
			// ダウンロード完了、一時ファイル作成しとく.
			ResourceManager.SaveCache(TEMP_FILE_NAME, httpObj.Bytes);
			StorageCache.cache.Regist(TEMP_FILE_NAME, string.Empty, httpObj.Bytes);
			StorageCache.cache.SaveList();

			// JSON解析.
			if (!hasListInCache)
			{
				// With no saved list, this first load marks every entry of the fetched list as
				// updated.
				LoadFileInfoFromCache(true, true);
			}
			else
			{
				// With a saved list, an entry is marked when it is newer than the current one or
				// absent from it; in both branches the result goes to the pending table, because
				// the temp file is read.
				LoadFileInfoFromCache(false, true);
			}

			// 保留しておいたローダを開始する.
			StartCacheLoaders();
			isDownloadingFileList = false;
		}

		/// <summary>
		/// A failed fetch builds no new update set, so a queued update-only loader starts only if
		/// its file was already marked.
		/// </summary>
		static void OnListError(IHttpData httpObj)
		{
			// キャッシュしてあったローダを開始しとく.
			StartCacheLoaders();
			isDownloadingFileList = false;
		}

		/// <summary>
		/// キャッシュDLデータからファイル情報をロードする.
		/// </summary>
		static void LoadFileInfoFromCache(bool isFirstLoad, bool isUseTemp)
		{
			// isUseTemp chooses between the fetched list and the saved one; the parsed table then
			// replaces either the pending table or the current table. isFirstLoad decides how
			// updates are marked: on a first load, every entry is marked only if no saved list
			// exists; otherwise an entry is marked when it is absent from the current table or its
			// updatedAt is later.
			string cacheFilePath;
			if (isUseTemp)
			{
				cacheFilePath = ResourceManager.GetCachePath() + TEMP_FILE_NAME;
			}
			else
			{
				cacheFilePath = ResourceManager.GetCachePath() + LIST_FILE_NAME;
			}

			// MD5リストファイルを取得して埋め込み.
			if (System.IO.File.Exists(cacheFilePath))
			{
				// JSON読み込み.
				string fileText = System.IO.File.ReadAllText(cacheFilePath, System.Text.Encoding.UTF8);
				// A missing file, or text that is not a JSON object, leaves both tables and the
				// update set unchanged.
				object obj = Json.Deserialize(fileText);
				IDictionary resDic = obj as IDictionary;
				if (resDic != null)
				{
					Dictionary<string, FileInfo> tempFileList = new Dictionary<string, FileInfo>();
					foreach (var key in resDic.Keys)
					{
						string keyStr = key.ToString();
						var fileDic = resDic[keyStr] as IDictionary;

						// 基本情報を取得しておく.
						FileInfo info = null;
						// An entry whose value is not an object is skipped and never marked.
						if (fileDic != null)
						{
							info = new FileInfo();
							info.Parse(fileDic);	// 情報詳細取得.

							// テンプファイルに一時的に登録しておく.
							tempFileList.Add(keyStr, info);
						}

						// ファイルごと更新確認.
						if (info != null)
						{
							if (!isFirstLoad)
							{
								if (downloadFileInfo.ContainsKey(keyStr))
								{
									DateTime currentTime = downloadFileInfo[keyStr].updatedAt;
									// Example: if the current entry has an earlier time and the
									// fetched one a later time, the key is marked. An equal or
									// earlier time leaves it unmarked, so a changed hash alone
									// does not mark a file.
									if (info.updatedAt > currentTime)
									{
										// Keys stay in the update set until RemoveUpdatedFile
										// drops them, so repeated checks add no duplicates.
										if (!updateFileInfo.ContainsKey(keyStr))
										{
											updateFileInfo.Add(keyStr, true);
										}
									}
								}
								else
								{
									if (!updateFileInfo.ContainsKey(keyStr))
									{
										updateFileInfo.Add(keyStr, true);
									}
								}
							}
							else
							{
								if (!hasListInCache)
								{
									if (!updateFileInfo.ContainsKey(keyStr))
									{
										updateFileInfo.Add(keyStr, true);
									}
								}
							}
						}
					}

					// DL完了して保存してから通してもらう.
					// 一時ファイルからリスト作成時以外は、現在ファイルを作る.
					if (isUseTemp)
					{
						// The fetched list is kept only in memory as pending; the saved list
						// changes key by key in RemoveUpdatedFile.
						tempFileInfo = tempFileList;
					}
					else
					{
						downloadFileInfo = tempFileList;
					}
				}
			}
		}

		static void StartCacheLoaders()
		{
			// Each queued loader starts from the parameters stored by its CacheParams call. A
			// loader whose RequestCache returns false, such as an update-only file with nothing
			// newer, is not registered with ResourceManager.
			int cachedCount = 0;
			foreach (FileDownLoader loader in cacheLoaderList)
			{
				// 保留ファイルを開始する.
				bool isRequested = loader.RequestCache();
				if (isRequested)
				{
					ResourceManager.RegistDownload(loader);
					cachedCount++;
				}
			}
			cacheLoaderList.Clear();

			// ダウンロードが無ければ終了通知
			if (cachedCount == 0)
			{
				// When nothing started, the web view is told that no diff download is needed, and
				// the temporary list is removed because no loader will take over its entries.
				lm.CallWebPartsJavaScript(Gui.WebView.WEBVIEW_MAIN, "diffDownloadNone()", -0.1f);
				DeleteTemp();
			}
		}

		/// <summary>
		/// 現在リストから音声データのキャッシュを削除する.
		/// </summary>
		public static void RemoveVoiceFileInfo()
		{
			// Drops every entry whose key begins with "voice/" and saves the result; an empty
			// table is left alone and the file is not rewritten.
			if (downloadFileInfo.Count > 0)
			{
				Dictionary<string, FileInfo> newFileInfo = new Dictionary<string, FileInfo>();
				foreach (var key in downloadFileInfo.Keys)
				{
					if (key.StartsWith("voice/") == false)
					{
						newFileInfo.Add(key, downloadFileInfo[key]);
					}
				}
				downloadFileInfo = newFileInfo;
				RemakeInfoFile();
			}
		}

		/// <summary>
		/// 現在ファイル情報から現在リストを作り直す.
		/// </summary>
		static void RemakeInfoFile()
		{
			// Writes the current table back as JSON in which each key maps to hash, updatedAt and
			// fileSizeMB; the last two are written as strings, which FileInfo.Parse reads back.
			Dictionary<string, IDictionary> remakeFileInfo = new Dictionary<string, IDictionary>();
			foreach (var key in downloadFileInfo.Keys)
			{
				FileInfo info = downloadFileInfo[key];
				Dictionary<string, object> dic = new Dictionary<string, object>();
				dic.Add("hash", info.hash);
				dic.Add("updatedAt", info.updatedAt.ToString());
				dic.Add("fileSizeMB", info.fileSizeMB.ToString());
				remakeFileInfo.Add(key, dic);
			}

			// レンバリング.
			string addJsonTex = Json.Serialize(remakeFileInfo);

			// 現在ファイルを保存.
			string cacheFilePath = ResourceManager.GetCachePath() + LIST_FILE_NAME;
			// The old file is deleted and rewritten in full, and hasListInCache becomes true, so
			// later list loads compare against it.
			if (System.IO.File.Exists(cacheFilePath))
			{
				System.IO.File.Delete(cacheFilePath);
			}

			System.IO.File.WriteAllText(cacheFilePath, addJsonTex, System.Text.Encoding.UTF8);
			hasListInCache = true;
		}

		/// <summary>
		/// Parsed form of one list entry.
		/// </summary>
		class FileInfo
		{
			public string hash;
			public double fileSizeMB;
			public DateTime updatedAt = DateTime.MinValue;

			/// <summary>
			/// JSONの中身を解析して情報を取得する.
			/// </summary>
			public void Parse(IDictionary dic)
			{
				// ハッシュ値.
				hash = JsonAccessor.TryGetValueJ(dic, "hash", string.Empty);

				// 更新日時.
				string jsonDateTime = JsonAccessor.TryGetValueJ(dic, "updatedAt", string.Empty);
				// A missing or empty updatedAt gives DateTime.MinValue, so any dated entry
				// compares as newer. A non-empty date that DateTime.Parse cannot read throws, and
				// LoadFileInfoFromCache does not catch it.
				if (!string.IsNullOrEmpty(jsonDateTime))
				{
					updatedAt = DateTime.Parse(jsonDateTime);
				}
				else
				{
					updatedAt = DateTime.MinValue;
				}

				// ファイルサイズ取得.
				string jsonFileSizeMB = JsonAccessor.TryGetValueJ(dic, "fileSizeMB", string.Empty);
				if (!string.IsNullOrEmpty(jsonFileSizeMB))
				{
					System.Double size = 0d;
					// A size that fails to parse leaves fileSizeMB as it was, which is 0 for a new
					// instance.
					if (System.Double.TryParse(jsonFileSizeMB, out size))
					{
						fileSizeMB = size;
					}
				}
				else
				{
					fileSizeMB = 0d;
				}
			}
		}
	}
}
