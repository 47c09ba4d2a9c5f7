/*
 * Serves as the static hub for getting resource bytes and assets in a Unity app. Synchronous Load
 * tries the memory cache, then the storage cache, then the Resources folder. LoadAsset turns those
 * bytes into an asset bundle or falls back to Resources. Asynchronous loaders, streaming loaders,
 * downloads and local async reads are kept in separate lists, and each list hands one step
 * callback to Main.RegistProceses when its first entry arrives; that callback returns true once
 * its list is empty. Loaders shared by filename are reference-counted and destroyed at zero, while
 * asset bundles have their own name table and reference counts.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using Torteza;
using Torteza.Resource;

namespace Torteza.Resource
{
public static class ResourceManager
{
	public static bool IsBootDownloading = false;

	static List<Torteza.Resource.AssetLoader.ObjectAssetLoader> LoadObjectList = new List<Torteza.Resource.AssetLoader.ObjectAssetLoader>();
	static List<Torteza.Resource.AssetLoader.StreamingAssetLoader> StreamingList = new List<Torteza.Resource.AssetLoader.StreamingAssetLoader>();
	static List<FileDownLoader> fileDownloadList = new List<FileDownLoader>();
	static List<FileLocalAsyncLoader> asyncLoaderList = new List<FileLocalAsyncLoader>();

	/// <summary>
	/// Maps a filename to the loader already started for it, so repeated requests share one loader.
	/// The matching count below tracks how many holders it has.
	/// </summary>
	static Dictionary<string, Torteza.Resource.AssetLoader.IAssetLoader> activeAssetLoader = new Dictionary<string, Torteza.Resource.AssetLoader.IAssetLoader>();

	static Dictionary<Torteza.Resource.AssetLoader.IAssetLoader, int> activeAssetLoaderRefCount = new Dictionary<Torteza.Resource.AssetLoader.IAssetLoader, int>();

	/// <summary>
	/// LockObj guards LoadObjectList and streamingLockObj guards StreamingList. The download and
	/// local async lists are changed without a lock.
	/// </summary>
	static object LockObj = new object();

	public static List<FileDownLoader> GetDownloadList(){
		return fileDownloadList;
	}

	public static byte[] LoadCache(string filename)
	{
		return LoadCache(filename, 0, 0);
	}

	/// <summary>
	/// The one-argument overload passes 0 for both offset and size.
	/// </summary>
	public static byte[] LoadCache(string filename, int offset, int size)
	{
		var found = ResourceManager.ExistsCache(filename);

		if (found) {
			var path = GetCachePath() + filename;

			return Torteza.Resource.File.Load(path, offset, size);
		}
		return null;
	}

	public static string LoadCacheText(string filename)
	{
		var found = ResourceManager.ExistsCache(filename);

		if (found) {
			var path = GetCachePath() + filename;

			return System.IO.File.ReadAllText(path, System.Text.Encoding.UTF8);
		}
		// A missing file yields an empty string rather than null.
		return string.Empty;
	}

	public static FileLocalAsyncLoader LoadCacheAsync(string filename, bool usedHashName=false)
	{
		// When usedHashName is set, both the existence check and the request use the hashed name
		// from GetFileHashName. Null is returned if the file is absent.
		var found = ResourceManager.ExistsCache(filename, usedHashName);

		if (found) {
			if (usedHashName) {
				filename = GetFileHashName(filename);
			}

			FileLocalAsyncLoader loader = new FileLocalAsyncLoader();
			loader.Request(filename);

			RegistLoadLocalAsync(loader);

			return loader;
		}
		return null;
	}

	//Localリソースから取得
	public static Texture LoadLocalTexture(string filename)
	{
		return LoadLocalResources(filename, typeof(Texture)) as Texture;

	}

	public static byte[] Load(string filename)
	{
		return Load(filename, 0, 0);
	}

	//キャッシュ製
	//	メモリキャッシュ
	//	ストレージキャッシュ
	//	同期ロード
	public static byte[] Load(string filename, int offset, int length)
	{
		//メモリキャッシュあり
		// Lookup order is memory cache, then storage cache, then built-in Resources; the first
		// non-null result wins. The offset and length arguments are not used on any path.
		byte[] dat = MemoryCache.cache.Get(filename);
		if (dat != null) {
			return dat;
		}

		//ストレージキャッシュあり
		var info = StorageCache.cache.Find(filename);
		if (info != null) {
			dat = StorageCache.cache.Get(filename, info);
			if (dat != null) {
				return dat;
			}
		}

		//ローカルファイルあり
		dat = LoadLocalFile(filename);
		if (dat != null) {
			return dat;
		}
		return null;
	}

	//実行時に指定ファイルのアセット取得
	//	ダウンロードして取得
	public static Torteza.Resource.AssetLoader.IAssetLoader LoadAsset(string name, System.Type type)
	{
		Torteza.Resource.AssetLoader.ObjectAssetLoader loader = null;

		// prefabはDLしない
		if (name.ToLower().Contains("prefab/")) {
			var asset = LoadLocalResources(name, type);
			if (asset != null) {
				loader = new Torteza.Resource.AssetLoader.ObjectAssetLoader(name, asset);

				RegistLoad(loader);
				return loader;
			}
			return null;
		}
		
		var dat = Load(name);
		
		if (dat != null) {
			try{

				// Building the bundle from memory is asynchronous. If it throws, the method
				// returns null instead of a loader.
				AssetBundleCreateRequest req = AssetBundle.CreateFromMemory(dat);

				loader = new Torteza.Resource.AssetLoader.ObjectAssetLoader(name, req);
				RegistLoad(loader);

			}catch{
				loader = null;
			}
			return loader;
		}else {
			//ローカルファイル
			var resourceName = name;
			// The bundle extension is removed so the name matches a Resources path; a name ending
			// in the extension loses exactly that many characters.
			if (resourceName.EndsWith(AppConfig.AssetBundleExtension)) {
				resourceName = resourceName.Substring(0, resourceName.Length - AppConfig.AssetBundleExtension.Length);
			}

			var asset = LoadLocalResources(resourceName, type);
			if (asset != null) {
				loader = new Torteza.Resource.AssetLoader.ObjectAssetLoader(resourceName, asset);

				RegistLoad(loader);
				return loader;
			}
		}
		return null;
	}

	public static Torteza.Resource.AssetLoader.IAssetLoader LoadAsset(string name)
	{
		return LoadAsset(name, null);
	}

	public static Torteza.Resource.AssetLoader.IAssetLoader LoadWebContentsDownload(string filename, string modified)
	{
		// A repeated request returns the existing loader and raises its count. Each call should be
		// balanced by RemoveActiveAssetLoader.
		if (activeAssetLoader.ContainsKey(filename)) {
			AddRefActiveAssetLoader(activeAssetLoader[filename]);
			return activeAssetLoader[filename];
		}

		Torteza.Resource.AssetLoader.IAssetLoader assetLoader = null;
		if (assetLoader == null) {
			var url = AppConfig.ResourceWebContentsURL;
			// The HTTP loader is stored and counted as active, but it is not added to any process
			// list here.
			var loader = new Torteza.Resource.AssetLoader.HttpAssetLoader(filename, modified, null);
			loader.RequestNoAssetResource(url);
			assetLoader = loader;
		}

		activeAssetLoader[filename] = assetLoader;
		AddRefActiveAssetLoader(activeAssetLoader[filename]);

		return assetLoader;
	}

	//実行時に指定ファイルをダウンロード
	//	Cache以前にDownloadするファイル
	public static FileDownLoader DownloadImageFile(string fileName, string saveDir, bool useHashName = false, System.Action<bool, string> callback = null)
	{
		FileDownLoader loader = new FileDownLoader();

		var url = AppConfig.ResourceImageURL;
		url = url + "/" + fileName;

		loader.CacheParams(url, fileName, 0, false, false, saveDir, useHashName);
		loader.SetCallbackFinish(callback);

		loader.RequestCache();

		RegistDownload(loader);

		return loader;
	}

	//実行時に指定ファイルをダウンロード
	//	Cache以前にDownloadするファイル
	public static FileDownLoader DownloadNativeFile(string fileName, System.Action<bool, string> callback = null, bool userPlatform = true, int multiPackCount =0, bool isUpdateOnly=false, bool isEnabledJs=true,string _saveDir=null, bool _useHashName=false)
	{
		FileDownLoader loader = new FileDownLoader();

		var url = AppConfig.ResourceNativeDataURL;
		if (userPlatform) {
			// With userPlatform set, the URL becomes base, platform folder, then fileName, each
			// joined with "/".
			url = url + "/" + AppConfig.GetPlatformFolderName();
		}
		url = url + "/" + fileName;

		loader.CacheParams(url, fileName, multiPackCount, isUpdateOnly, isEnabledJs,_saveDir,_useHashName);
		loader.SetCallbackFinish(callback);

		// In update-only mode no request is made and the loader is not queued; only the download
		// info list is updated.
		if (isUpdateOnly) {
			//こちらはダウンロードファイルのDL情報更新するだけ
			FileDownLoadInfoList.UpdateFileList(loader);
		}else{

			loader.RequestCache();

			RegistDownload(loader);

		}
		return loader;
	}

	//ロード中の個別でDownload中のjs/data/image/soundのリストから同じファイルが今DL中か
	public static bool IsDownloadingNativeFile(string filePath){
		foreach( var f in fileDownloadList ){
			// An exact, case-sensitive string comparison against each queued loader's file path.
			if (f.GetFilePath().Equals(filePath)) {
				return true;
			}
		}
		return false;
	}

	//ストリーミングアセット立ち上げ
	public static Torteza.Resource.AssetLoader.IAssetLoader LoadStreamingAssets(string fileName) {
		if (activeAssetLoader.ContainsKey(fileName)) {
			AddRefActiveAssetLoader(activeAssetLoader[fileName]);
			return activeAssetLoader[fileName];
		}

		Torteza.Resource.AssetLoader.IAssetLoader assetLoader = null;
		{
			var loader = new Torteza.Resource.AssetLoader.StreamingAssetLoader(fileName);
			loader.Request();

			assetLoader = loader;

			// A streaming loader is both queued for stepping and stored as the shared active
			// loader for fileName.
			RegistLoad(loader);
		}

		activeAssetLoader[fileName] = assetLoader;
		AddRefActiveAssetLoader(activeAssetLoader[fileName]);

		return assetLoader;
	}

	public static void AddRefActiveAssetLoader(Torteza.Resource.AssetLoader.IAssetLoader loader)
	{
		if (activeAssetLoaderRefCount.ContainsKey(loader)) {
			++activeAssetLoaderRefCount[loader];
		}else {
			activeAssetLoaderRefCount[loader] = 1;
		}
	}


	/// <summary>
	/// Loaders that were never counted are ignored. At zero, the count entry is removed, the first
	/// filename mapping to this loader is found by a linear scan and removed, and the loader is
	/// destroyed.
	/// </summary>
	public static void RemoveActiveAssetLoader(Torteza.Resource.AssetLoader.IAssetLoader loader)
	{
		if (activeAssetLoaderRefCount.ContainsKey(loader)) {
			--activeAssetLoaderRefCount[loader];
			if( activeAssetLoaderRefCount[loader] <= 0){
				activeAssetLoaderRefCount.Remove(loader);

				string key = string.Empty;
				foreach (var kv in activeAssetLoader) {
					if (kv.Value == loader) {
						key = kv.Key;
						break;
					}
				}
				if (!string.IsNullOrEmpty(key)) {
					activeAssetLoader.Remove(key);
				}

				loader.Destroy();
			}
		}
	}

	//Resourcesフォルダからロード実施
	static byte[] LoadLocalFile(string filename)
	{
		byte[] r = null;
		
		TextAsset textAsset = LoadLocalResources(filename, typeof(TextAsset)) as TextAsset;
		
		if( textAsset != null)
		{
			// The bytes are cloned before UnloadAsset releases the TextAsset, so the returned
			// array does not depend on the asset.
			r = textAsset.bytes.Clone() as byte[];
			
			Resources.UnloadAsset(textAsset);
			
			textAsset = null;
		}

		return r;
	}

	//Resourcesフォルダからロード実施
	static object LoadLocalResources(string name, System.Type type)
	{
		// A null type falls back to the untyped Resources.Load overload.
		if (type == null) {
			return Resources.Load(name);
		}
		return Resources.Load(name, type);
	}
	
	static internal void RegistLoad(Torteza.Resource.AssetLoader.ObjectAssetLoader LoadObj)
	{
		lock (LockObj) {
			//非同期処理後で置かないと、ロードでなく即終了する
			LoadObjectList.Add(LoadObj);
			// The step callback is handed to Main only when this add makes the count one, so an
			// already non-empty list does not register a second callback.
			if (LoadObjectList.Count==1) {
				Main.RegistProceses(Process);
			}
		}
	}

	static internal void RegistLoad(Torteza.Resource.AssetLoader.StreamingAssetLoader LoadObj)
	{
		lock (streamingLockObj) {
			StreamingList.Add(LoadObj);
			if (StreamingList.Count==1) {
				Main.RegistProceses(ProcessStreaming);
			}
		}
	}

	static internal void RegistLoadLocalAsync(FileLocalAsyncLoader LoadObj)
	{
		asyncLoaderList.Add(LoadObj);
		if (asyncLoaderList.Count==1) {
			Main.RegistProceses(ProcessLocalFileAsync);
		}
	}


	static public void RegistDownload(FileDownLoader LoadObj)
	{
		fileDownloadList.Add(LoadObj);
		if (fileDownloadList.Count==1) {
			Main.RegistProceses(ProcessNativeFileDownload);
		}
	}

	/// <summary>
	/// Steps every loader under the lock, then drops the finished ones. It returns true once none
	/// remain.
	/// </summary>
	static internal bool Process()
	{
		lock (LockObj) {
			foreach (var l in LoadObjectList) {
				l.Process();
			}
			LoadObjectList.RemoveAll(o=>o.IsDone);
			if (LoadObjectList.Count == 0) {
				return true;
			}
			return false;
		}
	}


	static object streamingLockObj = new object();

	static internal bool ProcessStreaming()
	{
		lock (streamingLockObj) {
			foreach (var l in StreamingList) {
				l.Process();
			}
			StreamingList.RemoveAll(o=>o.IsDone);
			if (StreamingList.Count == 0) {
				return true;
			}
			return false;
		}
	}


	static internal bool ProcessNativeFileDownload()
	{
		// Downloads are not stepped here; finished ones are only pruned by IsDone.
		fileDownloadList.RemoveAll(o=>o.IsDone);
		if (fileDownloadList.Count == 0) {
			return true;
		}
		return false;
	}

	static internal bool ProcessLocalFileAsync()
	{
		asyncLoaderList.RemoveAll(o=>o.IsDone);
		if (asyncLoaderList.Count == 0) {
			return true;
		}
		return false;
	}

	//指定区画に保存
	public static bool SaveStrage(string filename, byte[] data)
	{
		var path = GetStragePath() + filename;
		return Torteza.Resource.File.Save(path, data);
	}

	//キャッシュ区画に保存
	public static bool SaveCache(string filename, byte[] data)
	{
		var path = GetCachePath() + filename;
		if (!Torteza.Resource.File.Save(path, data)) {
			return false;
		}

		return true;
	}

	//Cacheから削除
	public static void DeleteCache(string filename)
	{
		var path = GetCachePath() + filename;
		Torteza.Resource.File.Delete(path);
	}

	//キャッシュ存在確認
	public static bool ExistsCache(string filename, bool useHashName=false)
	{
		var path = GetCachePath() + filename;
		if (useHashName) {
			path = GetCachePath() + GetFileHashName(filename);
		}
		return System.IO.File.Exists(path);
	}

	//ファイル名を指定してキャッシュ移動
	public static void MoveCache(string fromFilename, string toFilename)
	{
		var path = GetCachePath() + fromFilename;
		if (System.IO.File.Exists(path)) {
			var pathTo = GetCachePath() + toFilename;
			if (System.IO.File.Exists(pathTo)) {
				// An existing destination is deleted first so Move can overwrite it. Nothing
				// happens if the source is missing.
				System.IO.File.Delete(pathTo);
			}
			System.IO.File.Move(path, pathTo);
		}
	}

	//キャッシュディレクトリ存在確認
	public static bool ExistsCacheDirectory(string dirname)
	{
		var path = GetCachePath() + dirname;
		return Directory.Exists(path);
	}

	//リソースフォルダのハッシュネームをキャッシュフォルダの名前から作成
	public static string GetFileHashName(string filename)
	{
		// Joins the directory part with the decimal GetHashCode of the full filename. A bare name
		// with no directory gives "/" followed by the hash.
		var dirPath = System.IO.Path.GetDirectoryName(filename);
		return dirPath + "/" + filename.GetHashCode();
	}

	//保存パスの取得
	//	バックアップOFFパス
	static public string GetStragePath()
	{
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			return Application.persistentDataPath+"/";
		} else if (Application.platform == RuntimePlatform.Android) {
			return Application.persistentDataPath+"/";
		}else {
			// Drops the last six characters of dataPath, which is the Assets folder name in the
			// editor, so the folder sits beside it.
			return Application.dataPath.Substring(0, Application.dataPath.Length-6)+"/PersistentData/";
		}
	}

	//キャッシュパスの取得
	//	バックアップONパス
	static public string GetCachePath()
	{
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			// iOS keeps the cache in temporaryCachePath, while Android uses persistentDataPath for
			// both storage and cache.
			return Application.temporaryCachePath+"/";
		} else if (Application.platform == RuntimePlatform.Android) {
			return Application.persistentDataPath+"/";
		}else {
			return Application.dataPath.Substring(0, Application.dataPath.Length-6)+"/CacheData/";
		}
	}

	//キャッシュパスのデバッグパス取得
	//	プロセス通してあるキャッシュ化したときのデバック用フォルダ
	static public string GetCacheDebugPath()
	{
		return GetCachePath()+"_debug/";
	}

	//assetBundleリソースの参照渡し
	public static void UseAssetBundle(string name, AssetBundle assetBundle)
	{
		if (assetBundle == null) {
			return;
		}

		// The name is pointed at the latest bundle, and counts are kept per bundle object, so two
		// names for one bundle share a single count.
		loadedAssetBundle[name] = assetBundle;
		if (assetBundleRefCount.ContainsKey(assetBundle)) {
			++assetBundleRefCount[assetBundle];
		}else {
			assetBundleRefCount[assetBundle] = 1;
		}
	}

	public static int UnuseAssetBundle(AssetBundle assetBundle)
	{
		if (assetBundleRefCount.ContainsKey(assetBundle)) {
			int refCount = assetBundleRefCount[assetBundle];
			--refCount;
			// The count never drops below 0. Reaching 0 here does not unload; -1 means the bundle
			// is unknown.
			refCount = Mathf.Max(refCount, 0);
			assetBundleRefCount[assetBundle] = refCount;

			return refCount;
		}
		return -1;
	}

	public static int UnuseAssetBundle(string name)
	{
		if (loadedAssetBundle.ContainsKey(name)){
			return UnuseAssetBundle(loadedAssetBundle[name]);
		}
		return -1;
	}

	public static bool UnuseAssetBundleWithUnload(AssetBundle assetBundle, string debugName="")
	{
		int refCount = -1;
		if (assetBundleRefCount.ContainsKey(assetBundle)) {
			refCount = assetBundleRefCount[assetBundle];
			--refCount;
			refCount = Mathf.Max(refCount, 0);
			assetBundleRefCount[assetBundle] = refCount;
		}

		// Unloads only when the decrement reaches exactly 0. An unknown bundle leaves refCount at
		// -1 and returns false.
		if (refCount==0) {
			UnloadAssetBundle(assetBundle);
			return true;
		}
		return false;
	}

	static Dictionary<string, AssetBundle> loadedAssetBundle = new Dictionary<string, AssetBundle>();

	static Dictionary<AssetBundle, int> assetBundleRefCount = new Dictionary<AssetBundle, int>();

	//ロード済みのアセットバンドル取得
	public static AssetBundle FindAssetBundle(string name)
	{
		return loadedAssetBundle.ContainsKey(name) ? loadedAssetBundle[name] : null;
	}


	public static int GetRefCountAssetBundle(AssetBundle assetBundle)
	{
		return assetBundleRefCount.ContainsKey(assetBundle) ? assetBundleRefCount[assetBundle] : -1;
	}

	public static int GetRefCountAssetBundle(string name)
	{
		if (loadedAssetBundle.ContainsKey(name)){
			return GetRefCountAssetBundle(loadedAssetBundle[name]);
		}
		return -1;
	}

	public static void UnloadAssetBundle(AssetBundle assetBundle)
	{
		if (assetBundle == null) {
			return;
		}

		if (assetBundleRefCount.ContainsKey(assetBundle)) {

			assetBundleRefCount.Remove(assetBundle);
			// Only the first name mapped to this bundle is removed. The loop breaks right after
			// Remove so enumeration does not continue over the changed dictionary.
			foreach (var kv in loadedAssetBundle) {
				if (kv.Value == assetBundle) {
					loadedAssetBundle.Remove(kv.Key);
					break;
				}
			}
			//不要なものはunloadする．
			assetBundle.Unload(true);

		}
	}

	public static void UnloadAssetBundle(string name)
	{
		if (loadedAssetBundle.ContainsKey(name)) {
			// Unloads by name regardless of the current reference count.
			assetBundleRefCount.Remove(loadedAssetBundle[name]);
			loadedAssetBundle[name].Unload(true);
			loadedAssetBundle.Remove(name);
		}
	}

}
}
