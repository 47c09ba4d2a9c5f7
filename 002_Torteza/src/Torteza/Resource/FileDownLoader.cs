/*
 * Downloads one resource, or a numbered series of them, over HTTP into the resource cache, and
 * unpacks zip archives a few entries per frame. It reports progress to the main web view when
 * JavaScript calls are enabled. A loader is normally set up with CacheParams and started later by
 * FileDownLoadInfoList through RequestCache, which picks Request or RequestMulti and may decline
 * files the update list does not mark. A plain file is saved and registered at once; a zip is
 * saved, opened and handed to UpdateUnpack as a per-frame process. Each finished file is removed
 * from the update list and the next file of a series is requested; after the last file a short
 * frame delay comes before the finish callback, while an HTTP or unpack failure ends in the error
 * state with a false callback.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using Torteza.Net;
using Ionic.Zip;
using Torteza.Resource;

namespace Torteza.Resource
{
	public class FileDownLoader : IResourceLoader
	{
		// 定数.
		const int UNPACK_ONE_SET_COUNT = 20;	// 1フレーム内で可能な処理量で検討.
		/// <summary>
		/// Number of frames WaitFinishDownload lets pass before marking the download done.
		/// </summary>
		const int FINISH_DELAY_FRAME = 5;	// 数フレームスルーして3D再描画の時間稼ぎ

		// ステータス.
		private bool isDone = false;
		private bool isError = false;
		// この異常ステータスに入ったことを知らせるためのフラグ.
		private bool isFileNotFound = false;

		// HTTPDLオブジェクト.
		IHttpData httpData;
		Gui.LayoutManager lm;

		// zipファイルのパース用.
		private ZipFile zipFileObj = null;
		/// <summary>
		/// Full cache path of the saved zip; DisposeZipFile deletes that file.
		/// </summary>
		private string zipFilePath = string.Empty;
		/// <summary>
		/// Index of the next entry to extract; -1 means no zip is open.
		/// </summary>
		private int zipFileIndex = -1;

		private string filePath = string.Empty;
		/// <summary>
		/// Receives the success flag and the file name of filePath; it is cleared after one call.
		/// </summary>
		private System.Action<bool, string> finishCallback;

		// 一括ダウンロード用.
		private int multiFileNumber = 0;
		/// <summary>
		/// Number of files queued by RequestMulti; a non-zero value makes progress calls use the
		/// series form.
		/// </summary>
		private int multiFileCount = 0;
		/// <summary>
		/// Files of a series still to be requested, taken from the front.
		/// </summary>
		private List<MultiFileData> multiFileList = new List<MultiFileData>();
		private int finishDelay = 0;
		/// <summary>
		/// Taken from the cached parameters only when RequestCache actually starts a request.
		/// </summary>
		private bool isEnabledJs = true;

		protected internal FileDownLoader()
		{
		}

		/// <summary>
		/// ダウンロード終了ステータス.
		/// </summary>
		public bool IsDone
		{
			get { return this.isDone; }
		}
		public bool IsError
		{
			get { return this.isError; }
		}
		public bool IsFileNotFound
		{
			get { return this.isFileNotFound; }
		}

		/// <summary>
		/// バイナリデータ.
		/// </summary>
		public byte[] Bytes
		{
			get
			{
				// Downloaded data is written to the cache rather than kept here, so this getter
				// returns null.
				return null;
			}
		}

		/// <summary>
		/// 破棄.
		/// </summary>
		public void Dispose()
		{
			Http.CancelRequest(this.httpData);
			this.httpData = null;
		}

		/// <summary>
		/// ファイル名取得.
		/// </summary>
		/// <returns></returns>
		public string GetFilePath()
		{
			return this.filePath;
		}

		/// <summary>
		/// 取得済みの画像サイズからテクスチャを作成する.
		/// </summary>
		/// <param name="format"></param>
		/// <returns></returns>
		public Texture2D CreateImageTexture(TextureFormat format = TextureFormat.ARGB4444)
		{
			if (this.imageSize.x > 0f && this.imageSize.y > 0f)
			{
				// On low-spec devices the requested format is replaced with ARGB4444; with no
				// known size the method returns null.
				if (AppConfig.isLowSpec)
				{
					format = TextureFormat.ARGB4444;
				}
				Texture2D tex = new Texture2D((int)this.imageSize.x, (int)this.imageSize.y, format, false);
				// imageSize is set only by a non-zip download that returned an image, whose bytes
				// httpData holds (so after Dispose it would fail), or by unpacking a png or jpg,
				// whose bytes are kept in imageBytes.
				tex.LoadImage(this.imageBytes ?? this.httpData.Bytes);
				tex.Apply(true, true);
				return tex;
			}
			return null;
		}

		/// <summary>
		/// 一括読み込みの場合で現在なんファイル目か.
		/// </summary>
		/// <returns></returns>
		public int GetCurrentMultiNumber()
		{
			// Position in the series of the file being downloaded, counted from 1.
			return this.multiFileNumber;
		}

		/// <summary>
		/// 一括読み込みファイル数.
		/// </summary>
		public int GetMultiCount()
		{
			return this.multiFileCount;
		}

		/// <summary>
		/// ダウンロード進捗数.
		/// </summary>
		public int ProgressDownload
		{
			get
			{
				if (this.httpData != null)
				{
					return this.httpData.Progress;
				}
				return 0;
			}
		}

		/// <summary>
		/// 解凍進捗数.
		/// </summary>
		public int ProgressUnpack
		{
			get
			{
				if (this.zipFileIndex > 0 && this.zipFileObj != null)
				{
					// Example: 30 of 120 entries extracted gives 25. Before the first batch the
					// index is 0, so 0 is reported; after DisposeZipFile the index is -1, and
					// isDone alone decides between 0 and 100.
					return (int)((float)this.zipFileIndex / (float)this.zipFileObj.Entries.Count * 100);
				}
				if (this.isDone)
				{
					return 100;
				}
				return 0;
			}
		}

		/// <summary>
		/// ロードメソッド.
		/// </summary>
		/// <param name="_url"></param>
		/// <param name="_filePath"></param>
		public bool Request(string _url, string _filePath)
		{
			// The path is copied, then garbage is collected and unused assets are unloaded to free
			// memory before the download. The method returns true every time; the outcome arrives
			// through OnHttpSuccess or OnHttpError.
			this.filePath = string.Copy(_filePath);
			this.lm = Gui.LayoutManager.GetInstance();
			System.GC.Collect();
			Resources.UnloadUnusedAssets();

			this.httpData = Http.Request(_url, null, null, OnHttpSuccess, OnHttpProgress, OnHttpError, true);
			return true;
		}

		/// <summary>
		/// キャッシュしていたパラメータで開始リクエストする.
		/// </summary>
		/// <returns></returns>
		public bool RequestCache()
		{
			bool isRequested = false;
			// A series count above zero sends the cached parameters to RequestMulti. Otherwise one
			// file is requested, unless update-only is set and the update list does not mark the
			// path; then nothing starts and false is returned.
			if (this.cacheMultiCount > 0)
			{
				isRequested = this.RequestMulti(this.cacheUrl, this.cacheFilePath, this.cacheMultiCount, this.cacheIsUpdateOnly);
			}
			else
			{
				if (this.cacheIsUpdateOnly && !FileDownLoadInfoList.isUpdatedFile(this.cacheFilePath))
				{
				}
				else
				{
					isRequested = this.Request(this.cacheUrl, this.cacheFilePath);
				}
			}

			// JSリクエストを送るかどうか.
			if (isRequested)
			{
				this.isEnabledJs = this.cacheEnabledJs;
			}

			// キャッシュを削除しておく.
			this.cacheUrl = string.Empty;
			this.cacheFilePath = string.Empty;
			this.cacheMultiCount = 0;
			this.cacheIsUpdateOnly = false;
			this.cacheEnabledJs = true;
			return isRequested;
		}
		private string cacheUrl = string.Empty;
		private string cacheFilePath = string.Empty;
		private bool cacheEnabledJs = true;
		/// <summary>
		/// Save-directory prefix and hash-name flag, applied when files are written to the cache.
		/// </summary>
		private string cacheCustomSaveDir = string.Empty;
		private bool cacheIsUsedHashName = false;
		/// <summary>
		/// 開始リクエスト用のパラメータをキャッシュしておく.
		/// </summary>
		/// <param name="_url"></param>
		/// <param name="_filePath"></param>
		/// <param name="_multiCount"></param>
		/// <param name="_isUpdateOnly"></param>
		/// <param name="_isEnabledJs"></param>
		/// <param name="_saveDir"></param>
		/// <param name="_useHashName"></param>
		public void CacheParams(
			string _url,
			string _filePath,
			int _multiCount,
			bool _isUpdateOnly,
			bool _isEnabledJs,
			string _saveDir = null,
			bool _useHashName = false)
		{
			// Only stores the parameters; nothing is requested until RequestCache runs.
			this.cacheUrl = _url;
			this.cacheFilePath = _filePath;
			this.cacheMultiCount = _multiCount;
			this.cacheIsUpdateOnly = _isUpdateOnly;
			this.cacheEnabledJs = _isEnabledJs;
			this.cacheCustomSaveDir = _saveDir;
			this.cacheIsUsedHashName = _useHashName;
		}
		private int cacheMultiCount = 0;
		private bool cacheIsUpdateOnly = false;

		/// <summary>
		/// マルチロードメソッド ( 名称は同じだが中身が違うファイルを順次ロードする。連番で名前に数字を含んでいることが必要。 )
		/// </summary>
		/// <param name="_url"></param>
		/// <param name="_filePath"></param>
		public bool RequestMulti(string _url, string _filePath, int multCount, bool isUpdateOnly)
		{
			// _url must contain a '/', or Substring throws. Example: a URL ending in "/pack.zip",
			// with multCount 3 and _filePath "sound/pack.zip", fetches pack1.zip to pack3.zip from
			// the same URL folder and saves them as "sound/pack1.zip" and so on. The names come
			// from the URL, not from _filePath.
			string baseUrl = _url.Substring(0, _url.LastIndexOf('/'));
			string baseFilename = Path.GetFileNameWithoutExtension(_url);
			string baseExt = Path.GetExtension(_url);

			string baseCachePath = string.Empty;
			int cachePathIndex = _filePath.LastIndexOf('/');
			// A path with no '/', or with one only at index 0, gives an empty folder, so the
			// numbered names are used bare.
			if (cachePathIndex > 0)
			{
				baseCachePath = _filePath.Substring(0, cachePathIndex + 1);
			}

			for (int i = 1; i <= multCount; i++)
			{
				string filename = baseFilename + i + baseExt;	// 連番入り.zipファイル名.
				string dlUrl = baseUrl + "/" + filename;
				string cachePath = baseCachePath + filename;

				// 更新しかダウンロードしない場合.
				if (isUpdateOnly && !FileDownLoadInfoList.isUpdatedFile(cachePath))
				{
					// In update-only mode, a numbered file the update list does not mark is
					// skipped; the remaining files keep their numbers from i.
					continue;
				}

				MultiFileData data = new MultiFileData(dlUrl, cachePath);
				multiFileList.Add(data);
			}

			// If every file was skipped, nothing starts and false is returned. Otherwise the first
			// file is requested at once, and each following file is requested from OnHttpSuccess
			// or UpdateUnpack when the previous one finishes.
			if (multiFileList.Count > 0)
			{
				this.multiFileCount = multiFileList.Count;
				this.NextMultiFileRequest();
				// Sets the first file's position to 1, whatever value NextMultiFileRequest left.
				this.multiFileNumber = 1;
				return true;
			}

			return false;
		}

		/// <summary>
		/// ダウンロード終了時のコールバックを設定する.
		/// </summary>
		/// <param name="_callback"></param>
		public void SetCallbackFinish(System.Action<bool, string> _callback)
		{
			this.finishCallback = _callback;
		}

		void OnHttpProgress(IHttpData httpObj)
		{
			// A series download reports the file number, the file count and this file's progress;
			// a single download reports its progress only.
			if (multiFileCount > 0)
			{
				if (this.isEnabledJs)
				{
					lm.CallWebPartsJavaScript(Gui.WebView.WEBVIEW_MAIN, "progressDownloadMulti(" + this.multiFileNumber + "," + multiFileCount + "," + httpObj.Progress + ")", -0.1f);
				}
			}
			else
			{
				if (this.isEnabledJs)
				{
					lm.CallWebPartsJavaScript(Gui.WebView.WEBVIEW_MAIN, "progressDownload(" + httpObj.Progress + ")", -0.1f);
				}
			}
		}

		void OnHttpSuccess(IHttpData httpObj)
		{
			// Only paths ending in ".zip" are unpacked, and the test is on the cache path, not the
			// URL. The archive is saved first because ZipFile.Read opens it from disk.
			if (this.filePath.EndsWith(".zip"))
			{
				// 解凍ステップに進む

				// zipファイルの作成.
				ResourceManager.SaveCache(this.filePath, httpObj.Bytes);

				// ゲーム中のロードしているアセットをアンロードしておく.
				Resources.UnloadUnusedAssets();

				if (this.isEnabledJs)
				{
					// webpartに解凍中.
					lm.CallWebPartsJavaScript(Gui.WebView.WEBVIEW_MAIN, "unpackDownload()", -0.1f);
				}

				// zipファイルのパースを開始し、解凍を開始.
				string cachePath = ResourceManager.GetCachePath() + this.filePath;
				// A read failure leaves zipFileObj null, and the unpack step then ends the loader
				// in the error state.
				try
				{
					this.zipFileObj = ZipFile.Read(cachePath);
				}
				catch (System.Exception)
				{
					this.zipFileObj = null;
				}
				// The saved archive path is kept so DisposeZipFile can delete it after unpacking.
				this.zipFilePath = cachePath;
				// Unpacking starts at entry 0; UpdateUnpack, registered next, extracts the entries
				// in batches across frames.
				this.zipFileIndex = 0;

				// フレーム更新中に解凍する.
				Main.RegistProceses(this.UpdateUnpack);
			}
			else
			{
				// 保存先ディレクトリ指定がある場合.
				string extractFilename = filePath;
				// A custom save directory prefixes the stored name: "img/a.png" under "dl" becomes
				// "dl/img/a.png".
				if (!string.IsNullOrEmpty(this.cacheCustomSaveDir))
				{
					extractFilename = this.cacheCustomSaveDir + "/" + filePath;
				}

				// ハッシュファイル名にするか.
				if (this.cacheIsUsedHashName)
				{
					// With hash names, the file name becomes the string hash of the full stored
					// path while the folder stays the same, so "dl/img/a.png" becomes "dl/img/"
					// followed by that number.
					int hashName = extractFilename.GetHashCode();
					string dirPath = Path.GetDirectoryName(extractFilename);
					extractFilename = dirPath + "/" + hashName;
				}

				// zipファイルでなければ終了ステップに.
				// キャッシュを保存.
				ResourceManager.SaveCache(extractFilename, httpObj.Bytes);
				// The update list is keyed by the request path, not by the rewritten save name.
				FileDownLoadInfoList.RemoveUpdatedFile(this.filePath);
				StorageCache.cache.Regist(extractFilename, string.Empty, httpObj.Bytes);
				StorageCache.cache.SaveList();

				// 画像情報が含まれている場合は読み込んで保存する.
				if (httpObj.Image != null)
				{
					// The size is recorded under the save name, so a later GetSize on that name
					// finds it without loading the image.
					this.imageSize = new Vector2(httpObj.Image.width, httpObj.Image.height);
					FileImageSizeTable.AddSize(extractFilename, this.imageSize);
					FileImageSizeTable.Save();

					// この画像を捨てる
					httpObj.Image = null;
					Resources.UnloadUnusedAssets();
				}

				// A numbered set goes on with its next file, as after an unpack.
				if (this.multiFileList.Count > 0)
				{
					this.NextMultiFileRequest();
				}
				else
				{
					// 終了チェックは1フレーム後にやるので、記録に残しておく.
					this.ToFinishDownload();
				}
			}
		}
		private Vector2 imageSize = Vector2.zero;
		private byte[] imageBytes = null;

		void OnHttpError(IHttpData httpObj)
		{
			if (httpObj != null)
			{
				if (!string.IsNullOrEmpty(httpObj.ErrorString))
				{
					// Any error text containing "Not Found" or "not found" marks the file as
					// missing. The loader ends in error either way, and in a series the remaining
					// files are not requested.
					if (httpObj.ErrorString.Contains("Not Found") || httpObj.ErrorString.Contains("not found"))
					{
						this.isFileNotFound = true;
					}
				}
			}

			// エラー扱い
			this.ToErrorStatus();
		}

		/// <summary>
		/// エラー扱いにして終わり
		/// </summary>
		void ToErrorStatus()
		{
			// Sets done and error together, then calls the callback with false, at most once per
			// callback set.
			this.isDone = true;
			this.isError = true;
			if (this.isEnabledJs)
			{
				lm.CallWebPartsJavaScript(Gui.WebView.WEBVIEW_MAIN, "errorDownload()", -0.1f);
			}

			// 終了コールバック
			if (this.finishCallback != null)
			{
				// 終了通知を送る.
				string dlFilename = System.IO.Path.GetFileName(this.filePath);
				this.finishCallback(false, dlFilename);
				this.finishCallback = null;
			}
		}

		/// <summary>
		/// zipファイル解放して、一時ファイルを削除する.
		/// </summary>
		void DisposeZipFile()
		{
			if (this.zipFileObj != null)
			{
				this.zipFileObj.Dispose();
				this.zipFileObj = null;
			}
			// With -1 here, ProgressUnpack stops counting entries and reports from isDone.
			this.zipFileIndex = -1;

			// 一時作成したzipファイルを削除.
			try
			{
				// A failure while deleting the temporary zip is ignored, and the path is cleared
				// anyway.
				if (System.IO.File.Exists(this.zipFilePath))
				{
					System.IO.File.Delete(this.zipFilePath);
				}
			}
			catch{}
			this.zipFilePath = string.Empty;
		}

		/// <summary>
		/// zipを解凍する、解凍完了したらtrue
		/// </summary>
		/// <returns></returns>
		bool UpdateUnpack()
		{
			// A zip that failed to open ends the loader in error on the first frame, after its
			// saved file is deleted.
			if (this.zipFileObj == null)
			{
				// zipファイルパースに失敗していた場合.
				this.DisposeZipFile();
				this.ToErrorStatus();
				return true;
			}

			// Entries are extracted next to the saved zip, under baseCachePath. savePath names
			// them relative to the cache, starting from the folder of filePath.
			string cachePath = ResourceManager.GetCachePath() + this.filePath;
			string baseCachePath = System.IO.Path.GetDirectoryName(cachePath);
			string baseSaveDir = System.IO.Path.GetDirectoryName(this.filePath);

			int currentIndex = this.zipFileIndex;
			// Batch bounds are inclusive. Example: 45 entries are handled as indices 0–19, 20–39
			// and 40–44 over three calls; the first two calls report 20/45 and 40/45 and return
			// false.
			int nextIndex = this.zipFileIndex + UNPACK_ONE_SET_COUNT - 1;
			int totalCount = this.zipFileObj.Entries.Count;
			if (nextIndex >= this.zipFileObj.Entries.Count)
			{
				nextIndex = this.zipFileObj.Entries.Count - 1;
			}

			try
			{
				for (int i = currentIndex; i <= nextIndex; i++)
				{
					// ひとつの解凍.
					ZipEntry entry = this.zipFileObj[i];
					string unpackCachePath = baseCachePath + "/" + entry.FileName;
					string savePath = baseSaveDir + "/" + entry.FileName;

					// 展開先がキャッシュディレクトリ外を指すエントリは扱わない.
					if (!IsInsideDirectory(baseCachePath, unpackCachePath))
					{
						// An entry that resolves outside the zip's folder, for example through
						// "../", throws, and the catch below ends the whole unpack in error.
						throw new IOException("Invalid zip entry path: " + entry.FileName);
					}

					// A folder entry has no data: its files are entries of their own.
					if (entry.IsDirectory)
					{
						// A folder entry counts as done but writes nothing.
						this.zipFileIndex++;
						continue;
					}

					// 展開するときにハッシュファイル名にするか.
					string extractCachePath = unpackCachePath;
					// Any existing copy is deleted first, so extraction writes a fresh file.
					if (System.IO.File.Exists(unpackCachePath))
					{
						System.IO.File.Delete(unpackCachePath);
					}
					entry.Extract(baseCachePath);

					// 保存先ディレクトリ指定がある場合.
					string saveFilepath = savePath;
					if (!string.IsNullOrEmpty(this.cacheCustomSaveDir))
					{
						saveFilepath = this.cacheCustomSaveDir + "/" + saveFilepath;
					}

					// ハッシュファイル名にするか.
					if (this.cacheIsUsedHashName)
					{
						int hashName = saveFilepath.GetHashCode();
						string dirPath = Path.GetDirectoryName(saveFilepath);
						saveFilepath = dirPath + "/" + hashName;
					}

					// ファイル名が変更になっていたら、リネームする.
					if (!savePath.Equals(saveFilepath))
					{
						// When a save directory or hash name changed the name, the extracted file
						// is moved to the cache path of the new name, replacing any file already
						// there; the steps below read the moved file.
						string renameCachePath = ResourceManager.GetCachePath() + saveFilepath;
						if (System.IO.File.Exists(renameCachePath))
						{
							System.IO.File.Delete(renameCachePath);
						}
						System.IO.File.Move(unpackCachePath, renameCachePath);
						extractCachePath = renameCachePath;
					}

					// 解凍したファイルを保存.
					byte[] tBytes = System.IO.File.ReadAllBytes(extractCachePath);

					// 画像データならば、キャッシュしてサイズを取得する.
					if (unpackCachePath.EndsWith(".png") || unpackCachePath.EndsWith(".jpg"))
					{
						// Images are recognised by a ".png" or ".jpg" ending and decoded once to
						// read their size. imageBytes keeps the last image of the archive for
						// CreateImageTexture.
						Texture2D tTex = new Texture2D(2, 2);
						tTex.LoadImage(tBytes);
						this.imageSize = new Vector2(tTex.width, tTex.height);
						this.imageBytes = tBytes;
						FileImageSizeTable.AddSize(saveFilepath, this.imageSize);
						FileImageSizeTable.Save();
						tTex = null;
					}

					// 登録作業。この後でファイル破棄.
					StorageCache.cache.Regist(saveFilepath, string.Empty, tBytes);

					// 解凍カウントに追加.
					this.zipFileIndex++;
				}

				// メモリ開放.
				System.GC.Collect();
				Resources.UnloadUnusedAssets();
			}
			catch (System.Exception)
			{
				// Any failure in the batch, the path check included, deletes the zip and ends in
				// error. It returns before SaveList, so this batch's registrations are not saved
				// by this call.
				this.DisposeZipFile();
				this.ToErrorStatus();
				return true;
			}

			// リスト保存.
			StorageCache.cache.SaveList();

			// Entries remain: progress is reported and false is returned, so the process runs
			// again next frame.
			if (this.zipFileIndex < this.zipFileObj.Entries.Count)
			{
				// まだ終了していないので継続.
				if (this.isEnabledJs)
				{
					lm.CallWebPartsJavaScript(Gui.WebView.WEBVIEW_MAIN, "progressUnpack(" + this.zipFileIndex + "," + this.zipFileObj.Entries.Count + ")", -0.1f);
				}
				return false;
			}

			// zipファイルが終了していたら、マルチファイルダウンロードか終了ステップに.
			// 現状のMD5として保存する.
			FileDownLoadInfoList.RemoveUpdatedFile(this.filePath);

			// 使い終わったzipファイル削除.
			this.DisposeZipFile();

			// マルチチェック.
			if (this.multiFileList.Count > 0)
			{
				// The next file of the series starts its own download; the finish step waits until
				// the last file is done.
				this.NextMultiFileRequest();
			}
			else
			{
				// 解凍完了表示して、終了ステップに.
				if (this.isEnabledJs)
				{
					// The final report uses the count taken before DisposeZipFile released the
					// zip.
					lm.CallWebPartsJavaScript(Gui.WebView.WEBVIEW_MAIN, "progressUnpack(" + totalCount + "," + totalCount + ")", -0.1f);
				}

				// 終了チェックは1フレーム後にやるので、記録に残しておく.
				this.ToFinishDownload();
			}
			return true;
		}

		/// <summary>
		/// パスが指定ディレクトリの内側にあるかどうか.
		/// </summary>
		private static bool IsInsideDirectory(string baseDir, string path)
		{
			// Both paths are made absolute. The trailing separator on the base keeps a sibling
			// such as "data2" from matching a base "data". An empty base means the current
			// directory.
			string baseFull = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
			if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				baseFull += Path.DirectorySeparatorChar;
			}
			string full = Path.GetFullPath(path);
			return full.StartsWith(baseFull, System.StringComparison.Ordinal);
		}

		/// <summary>
		/// 終了待ちにしてフレームごとにDownload終了チェックを行わせる.
		/// </summary>
		void ToFinishDownload()
		{
			// Trace: with finishDelay 5, WaitFinishDownload returns false on five calls and
			// finishes on the sixth.
			this.finishDelay = FINISH_DELAY_FRAME;
			Main.RegistProceses(this.WaitFinishDownload);
		}

		/// <summary>
		/// ダウンロード終了した.
		/// </summary>
		bool WaitFinishDownload()
		{
			// 数フレーム待つ.
			if (this.finishDelay > 0)
			{
				this.finishDelay--;
				return false;
			}

			// Marks the download done with no error; the callback gets true and is cleared after
			// one call.
			this.isDone = true;
			this.isError = false;
			if (this.isEnabledJs)
			{
				lm.CallWebPartsJavaScript(Gui.WebView.WEBVIEW_MAIN, "finishDownload()", -0.1f);
			}

			// 終了コールバック
			if (this.finishCallback != null)
			{
				// 終了通知を送る.
				string dlFilename = System.IO.Path.GetFileName(this.filePath);
				this.finishCallback(true, dlFilename);
				this.finishCallback = null;
			}
			return true;
		}

		/// <summary>
		/// マルチ登録されているデータをダウンロードリクエストを始める
		/// </summary>
		bool NextMultiFileRequest()
		{
			// マルチダウンロードの判定.
			if (multiFileList.Count > 0)
			{
				// The front file is requested before it is removed, and the series position goes
				// up by one.
				MultiFileData data = multiFileList[0];
				Request(data.url, data.filePath);
				multiFileList.RemoveAt(0);
				multiFileNumber++;
				return true;
			}
			else
			{
				multiFileNumber = 0;
				multiFileCount = 0;
			}
			return false;
		}
	}

	/// <summary>
	/// URL and cache path of one file in a series.
	/// </summary>
	class MultiFileData
	{
		public string url = string.Empty;
		public string filePath = string.Empty;
		public MultiFileData(string _url, string _filePath)
		{
			url = _url;
			filePath = _filePath;
		}
	}
}
