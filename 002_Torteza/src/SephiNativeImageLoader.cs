/*
 * Loads an image into texture, from the local cache when the file is there and by download
 * otherwise. Load starts exactly one loader, and the caller must then call Process repeatedly
 * until IsDone. After that, texture holds the image or IsError is set. A finished loader is
 * disposed and cleared, and Dispose drops the texture and any loader still running.
 */
using UnityEngine;
using Torteza.Resource;

public class SephiNativeImageLoader
{
    public Texture2D texture = null;  
	public bool IsDone { get; private set; }
	public bool IsError { get; private set; }
	public string imagePath;
	public bool IsFileNotFound { get; private set; }    // ファイルをサーバー側で取得出来なかった場合にtrue
	public bool IsDownloading { get; private set; }     // ファイルをダウンロード中の場合はtrue
	
	private FileLocalAsyncLoader localLoader = null;
	private FileDownLoader downloader = null;

	/// <summary>
	/// 追加で指定された場所も本体パスから調べる
	/// </summary>
	public static bool ExistsLocal(string path, string customSavePath = null)
	{
		string nativeImgPath = path;
		if (string.IsNullOrEmpty(customSavePath) == false)
		{
			nativeImgPath = customSavePath + "/" + path;
		}	

		return ResourceManager.ExistsCache(nativeImgPath, true);
	}

	public SephiNativeImageLoader()
	{
		this.IsDone = false;		
        this.IsError = false;
		IsFileNotFound = false;
		IsDownloading = false;
	}

	private string nativeImgPath;

	private TextureFormat textureFormat = TextureFormat.ARGB4444;

    public void Load(string path, TextureFormat format, string customSavePath = null)
    {
		// A load still running for an earlier image is released, and its results are cleared.
		Dispose();
		this.imagePath = path;
        this.IsDone = false;
		this.IsError = false;
		IsFileNotFound = false;
		IsDownloading = false;

		this.textureFormat= format;

		nativeImgPath = path;

		if (string.IsNullOrEmpty(customSavePath) == false)
		{
			nativeImgPath = customSavePath + "/" + path;
		}

		if(ResourceManager.ExistsCache(nativeImgPath, true))
		{
			localLoader = ResourceManager.LoadCacheAsync(nativeImgPath, true);
		}else{
			// The download receives the bare path and customSavePath separately, not the combined
			// cache path.
			downloader = ResourceManager.DownloadImageFile(path,customSavePath, true, null);

			IsDownloading = true;
		}
    }

    public void Process()
    {
		
		// Only one loader exists at a time, because Load disposes any earlier one before creating
		// a new one.
		if(downloader != null)
		{
			if(downloader.IsDone)
			{
				if(downloader.IsError)
				{
					IsError= true;
					// IsFileNotFound comes only from a download; a local load error leaves it
					// false.
					this.IsFileNotFound = downloader.IsFileNotFound;
				}else{
					texture = downloader.CreateImageTexture(this.textureFormat);
				}

				this.IsDone = true;
				downloader.Dispose();	
				downloader = null;
				IsDownloading = false;
			}
		}else if(localLoader != null)
		{
			if(localLoader.IsDone)
			{
				if(localLoader.IsError)
				{
					IsError= true;
				}else
				{
					texture = localLoader.CreateImageTexture(this.textureFormat);
				}

				this.IsDone = true;
				localLoader.Dispose();	
				localLoader = null;
			}
		}
    }

    //	Dispose
    public void Dispose()
    {       
	    texture = null;
	    // Dispose resets IsDone but leaves IsError and IsFileNotFound; Load clears those.
	    this.IsDone = false;

	    if(downloader != null)
	    {
		    downloader.Dispose();
		    downloader = null;
	    }
	    if(localLoader != null)
	    {
		    localLoader.Dispose();
		    localLoader = null;
	    }
    }
        

}
