/*
 * Keeps a cache of image loaders keyed by image path, with a reference count for each path, behind
 * static methods that forward to the single instance set in Awake. Loading a cached path returns
 * the same loader and raises its count; loading a new path first trims the cache once it is full,
 * then creates a loader with count 1 and starts it. Dispose lowers the count and releases the
 * loader when it reaches 0. Every frame, Update advances each unfinished loader.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Torteza;

public class SephiNguiImageManager : MonoBehaviour
{
	/// <summary>
	/// When a new load finds the cache at 144 entries, up to 24 entries with at most one reference
	/// are disposed first.
	/// </summary>
	const int CACHE_MAX = 144;
	const int CACHE_REMOVE = 24;

	// シングルトンインスタンス
	private static SephiNguiImageManager instance = null;

	/// <summary>
	/// Both tables always share the same key set: entries are added together in _Load and removed
	/// or cleared together in _Dispose and _DisposeAll.
	/// </summary>
	private Dictionary<string, SephiNativeImageLoader> cacheLoaderTable = new Dictionary<string, SephiNativeImageLoader>();
	private Dictionary<string, int> cacheRefCountTable = new Dictionary<string, int>();

	public static SephiNativeImageLoader Load(string imagePath, TextureFormat format = TextureFormat.ARGB4444)
	{
		if (instance != null) {
			// Returns null when no instance has woken.
			return instance._Load(imagePath, format);
		}
		return null;
	}
	public static bool ExistsLocal(string imagePath)
	{
		if (instance != null) {
			return instance._ExistsLocal(imagePath);
		}
		return false;
	}
	public static void Dispose(SephiNativeImageLoader loader)
	{
		if (instance != null) {
			instance. _Dispose(loader);
		}
	}
	public static void DisposeAll()
	{
		if (instance != null) {
			instance. _DisposeAll();
		}
	}
	public static bool IsLoading()
	{
		if (instance != null) {
			return instance._IsLoading();
		}
		return false;
	}
	public static bool IsDownloading()
	{
		if (instance != null) {
			return instance._IsDownloading();
		}
		return false;
	}

	public static void DownloadAtlasTexture(string materialPath)
	{
	}

	void Awake()
	{
		instance = this;
	}

	private SephiNativeImageLoader _Load(string imagePath, TextureFormat format)
	{
		if (cacheLoaderTable.ContainsKey(imagePath))
		{
			// Example: a second Load of a path already cached raises its count from 1 to 2 and
			// returns the same loader. The format passed on that second call is ignored.
			int refCount = cacheRefCountTable[imagePath];
			++refCount;
			cacheRefCountTable[imagePath] = refCount;

			return cacheLoaderTable[imagePath];
		}

		// Eviction runs before the new entry is added, so the entry returned is never one that
		// was just disposed.
		RefreshCacheLoader();
		SephiNativeImageLoader loader = new SephiNativeImageLoader();
		cacheLoaderTable[imagePath] = loader;
		cacheRefCountTable[imagePath] = 1;
		loader.Load(imagePath, format);

		return loader;
	}

	private int GetLoaderRefCount(SephiNativeImageLoader loader)
	{
		// Gives 0 when the path is no longer cached, for example after the loader was released.
		if (cacheRefCountTable.ContainsKey(loader.imagePath)) {
			return cacheRefCountTable[loader.imagePath];
		}
		return 0;
	}

	private bool _ExistsLocal(string imagePath)
	{
		if (cacheLoaderTable.ContainsKey(imagePath))
		{
			return true;
		}
		// A cached path counts as local even if its loader has not finished.
		return SephiNativeImageLoader.ExistsLocal(imagePath);
	}

	private IEnumerator _LoadDelay(SephiNativeImageLoader loader, string imagePath, TextureFormat format, float delay)
	{
		yield return new WaitForSeconds(delay);
		loader.Load(imagePath, format);
		RefreshCacheLoader();
	}

	private void RefreshCacheLoader()
	{
        // tweenアニメーションが使っているTextureの解放でnullになり落ちることがあるため全破棄はせず一部だけ解放する
		if (cacheLoaderTable.Count >= CACHE_MAX)
		{
            // 参照が1以下のものだけを対象にして解放する
			List<string> keys = new List<string>(cacheLoaderTable.Keys);
			// The keys are copied into a list before the loop because _Dispose removes entries
			// from the table during it.
			int removeCount = 0;
			foreach (string key in keys)
			{
				if (cacheLoaderTable.ContainsKey(key))
				{
					SephiNativeImageLoader loader = cacheLoaderTable[key];
					int current = GetLoaderRefCount(loader);
					if (current <= 1)
					{
						// With a count of 1, _Dispose lowers it to 0, so the entry is removed and
						// disposed in this single call.
						_Dispose(loader);
						++removeCount;
					}
				}

				if (removeCount >= CACHE_REMOVE)
				{
					break;
				}
			}

            // Runs only when the size threshold was reached, after the trim.
            Resources.UnloadUnusedAssets();
		}
	}

	private bool _Dispose(SephiNativeImageLoader loader)
	{
		if (cacheLoaderTable.ContainsKey(loader.imagePath))
		{
			// Example: a count of 3 drops to 2 and the loader stays cached; a count of 1 drops to
			// 0 and the loader is removed and disposed. Only that last case returns true, and a
			// path not in the cache returns false.
			int refCount = cacheRefCountTable[loader.imagePath];
			--refCount;
			if (refCount <= 0) {
				cacheLoaderTable.Remove(loader.imagePath);
				cacheRefCountTable.Remove(loader.imagePath);
				loader.Dispose();
				return true;
			} else {
				cacheRefCountTable[loader.imagePath] = refCount;
			}
			return false;
		}

		return false;
	}

	private void _DisposeAll()
	{
		// Disposes every cached loader whatever its reference count, then empties both tables.
		foreach (KeyValuePair<string, SephiNativeImageLoader>kvp in cacheLoaderTable) {
			kvp.Value.Dispose();
		}
		cacheLoaderTable.Clear();
		cacheRefCountTable.Clear();
		GC.Collect();
		Resources.UnloadUnusedAssets();
	}

	private bool _IsLoading()
	{
		foreach (KeyValuePair<string, SephiNativeImageLoader>kvp in cacheLoaderTable)
		{
			if (!kvp.Value.IsDone)
			{
				return true;
			}
		}
		return false;
	}

	private bool _IsDownloading()
	{
		foreach (KeyValuePair<string, SephiNativeImageLoader>kvp in cacheLoaderTable)
		{
			if (kvp.Value.IsDownloading)
			{
				return true;
			}
		}
		return false;
	}

	// Update is called once per frame
	void Update ()
	{
		// Process is called each frame only on cached loaders whose IsDone is false.
		foreach (KeyValuePair<string, SephiNativeImageLoader>kvp in cacheLoaderTable)
		{
			if (!kvp.Value.IsDone)
			{
				kvp.Value.Process();
			}
		}
	}
}
