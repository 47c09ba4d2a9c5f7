using System;
using UnityEngine;
using Torteza.Resource;
using Torteza.Net;

namespace Torteza.Resource.AssetLoader
{
    public class StreamingAssetLoader : IAssetLoader
    {
        public bool IsError { get; private set; }
        public string Name { get; private set; }

        public Texture2D Image { get { return null; } }
        public string Text { get { return null; } }
        public IHttpData HttpObj { get { return null; } }

        public bool IsNotFound
        {
            get { return false; }
        }

        public void CancelHttpRequest()
        {
        }

        private WWW assetWWW;
        private object Obj;
        private bool Done;

        protected internal StreamingAssetLoader(string name)
        {
            Name = name;
            Obj = null;
            Done = false;
            DoneDelegate = null;
            IsError = false;
        }

        public void Destroy()
        {
            if( Obj is AssetBundle )
            {
                ResourceManager.UnuseAssetBundleWithUnload(
                        Obj as AssetBundle,
                        this.Name);
            }
            Obj = null;
            // A request still in progress is released too.
            if (assetWWW != null)
            {
                assetWWW.Dispose();
                assetWWW = null;
            }
        }

        public void Request()
        {
            // ローカルのパスを結合する
            string path =
#if UNITY_EDITOR || UNITY_STANDALONE_WIN
                "file://" + Application.streamingAssetsPath + "/" + Name;
#else
                Application.streamingAssetsPath + "/" + Name;
#endif
            assetWWW = new WWW(path);
        }

        public StreamingAssetLoader SetDoneDelegate(System.Action<object> del)
        {
            DoneDelegate = del;
            return this;
        }

        public bool IsDone
        {
            get
            {
                return Obj != null || Done;
            }
        }
        public object GetAsset
        {
            get
            {
                return Obj;
            }
        }
        public System.Action<object> DoneDelegate { get; set; }

        protected internal void Process()
        {
            if (assetWWW != null && assetWWW.isDone)
            {
                if (!String.IsNullOrEmpty(assetWWW.error))
                {
                    IsError = true;
                }
                else if (Name.LastIndexOf(AppConfig.AssetBundleExtension) != -1)
                {
                    Obj = assetWWW.assetBundle;
                    ResourceManager.UseAssetBundle(Name, (AssetBundle)Obj);
                }
                else
                {
                    Obj = assetWWW.bytes;
                }

                // 処理終了
                assetWWW.Dispose();
                assetWWW = null;

                Done = true;
                if (DoneDelegate != null)
                {
                    DoneDelegate(Obj);
                }
            }
        }
    }
}
