/*
 * Downloads a named resource over HTTP from a base URL and exposes the result through the
 * IAssetLoader state flags. Request turns the downloaded bytes into an AssetBundle by creating an
 * ObjectAssetLoader for the bundle creation request and registering it with ResourceManager; that
 * loader's completion callback then fills in the asset. RequestNoAssetResource keeps the raw bytes
 * as the asset instead. Both paths first register the bytes in StorageCache under Name and
 * Modified and then save the cache list. On an HTTP error the loader ends as done with an error
 * and removes itself from ResourceManager's active loaders.
 */
using System;
using UnityEngine;
using Torteza.Resource;
using Torteza.Net;

namespace Torteza.Resource.AssetLoader
{
    public class HttpAssetLoader : IAssetLoader
    {
        public string Name { get; private set; }
        /// <summary>
        /// Modification stamp that is stored with the bytes in StorageCache when the download
        /// finishes.
        /// </summary>
        public string Modified { get; private set; }
        private Type Type { get; set; }

        public IHttpData HttpObj { get; set; }
        /// <summary>
        /// Set only on the asset bundle path. Destroy releases it, which hands its bundle back to
        /// ResourceManager for unloading.
        /// </summary>
        private ObjectAssetLoader LoadObj { get; set; }

        protected internal HttpAssetLoader(string filename, string modified, Type type)
        {
            HttpObj = null;
            LoadObj = null;
            this.Name = filename;
            this.Modified = modified;
            this.Type = type;
        }
        
        /// <summary>
        /// Set by the error callback, by the raw-bytes completion, or by OnAssetLoadDone once the
        /// bundle loader finishes.
        /// </summary>
        bool isDone;
        public bool IsDone { get { return isDone; } }

        bool isError;
        public bool IsError { get { return isError; } }

        object asset;
        public object GetAsset { get { return asset; } }

        /// <summary>
        /// Returns null while no asset is set or when the asset is not a T. For example, asking for
        /// an AssetBundle after RequestNoAssetResource gives null, because that path stores a
        /// byte[].
        /// </summary>
        public T GetAssetType<T>() where T : class
        {
            return asset as T;
        }

        /// <summary>
        /// Only the asset and the bundle loader are cleared; isDone and isError keep their values.
        /// </summary>
        public void Destroy()
        {
            if (LoadObj != null)
            {
                LoadObj.Destroy();
                LoadObj = null;
            }
            asset = null;
        }

        /// <summary>
        /// The URL is baseURL and Name joined as they are, so baseURL must already end with
        /// whatever separator the path needs. The method always returns true, and the outcome
        /// arrives later through the callbacks.
        /// </summary>
        public bool RequestNoAssetResource(string baseURL)
        {
            HttpObj = Http.Request(baseURL + Name,
                OnHttpDoneNoneCreateAssetBundle,
                OnHttpProgress,
                OnHttpError);

            return true;
        }

        public bool Request(string baseURL)
        {
            HttpObj = Http.Request(baseURL + Name,
                OnHttpDoneCreateAssetBundle,
                OnHttpProgress,
                OnHttpError);

            return true;
        }

        void OnHttpError(IHttpData httpObj)
        {
            isDone = true;
            isError = true;
            asset = null;

            // Pending requests are cancelled and the boot stamps are cleared only when the layout
            // manager reports true for the network-error scene change.
            Gui.LayoutManager lManager = Gui.LayoutManager.GetInstance();
            bool result = lManager.ChangeSceneNetworkError();
            if (result == true)
            {
                if (ResourceManager.IsBootDownloading == true)
                {
                    ResourceManager.IsBootDownloading = false;
                    // Both stamps are emptied, so the next SaveList writes them as empty strings.
                    AppConfig.WebResourceLastModified = string.Empty;
                    AppConfig.UnityResourceLastModified = string.Empty;
                }
                Http.CancelAllRequest();
            }
            // Removal happens whether or not the scene change succeeded.
            ResourceManager.RemoveActiveAssetLoader(this);
        }

        void OnHttpDoneCreateAssetBundle(IHttpData httpObj)
        {
            // The bytes are cached before the bundle is built, so the download stays cached even
            // if bundle creation later yields no bundle.
            StorageCache.cache.Regist(Name, Modified, httpObj.Bytes);
            StorageCache.cache.SaveList();

            AssetBundleCreateRequest request = AssetBundle.CreateFromMemory(httpObj.Bytes);

            // SetDoneDelegate returns the same loader, so the registered object is the one with
            // the callback. isDone stays false until OnAssetLoadDone runs.
            LoadObj = new ObjectAssetLoader(Name, request).SetDoneDelegate(OnAssetLoadDone);
            ResourceManager.RegistLoad(LoadObj);
        }

        void OnHttpDoneNoneCreateAssetBundle(IHttpData httpObj)
        {
            StorageCache.cache.Regist(Name, Modified, httpObj.Bytes);
            StorageCache.cache.SaveList();

            // Completes with no error; isError keeps its false value.
            isDone = true;
            asset = httpObj.Bytes;
        }

        void OnHttpProgress(IHttpData httpObj)
        {
        }

        void OnAssetLoadDone(object Obj)
        {
            // Bytes that make no asset bundle end as an error, not as a load without an asset.
            isDone = true;
            isError = Obj == null;
            asset = Obj;
        }
    }
}
