/*
 * Wraps either a pending AssetBundleCreateRequest or an object that is already available, behind
 * IAssetLoader. Process is called repeatedly. Once the request finishes, it takes the bundle,
 * records its use with ResourceManager under Name, and passes it to DoneDelegate. Calling Process
 * with no request pending marks the loader as errored. Destroy hands any AssetBundle it holds back
 * to ResourceManager for unloading.
 */
using System.Diagnostics;
using UnityEngine;
using Torteza.Resource;
using Torteza.Net;
using System;

namespace Torteza.Resource.AssetLoader
{
    public class ObjectAssetLoader : IAssetLoader
    {
        private AssetBundleCreateRequest Request;
        private object Obj;
        private bool Done;
        public string Name { get; private set; }

        public System.Action<object> DoneDelegate { get; set; }

        protected internal ObjectAssetLoader(string name, AssetBundleCreateRequest request)
        {
            this.Request = request;
            Name = name;
            DoneDelegate = null;
        }

        /// <summary>
        /// With a non-null obj, the loader counts as done at once, without Process ever running.
        /// </summary>
        protected internal ObjectAssetLoader(string name, object obj)
        {
            Obj = obj;
            Name = name;
            DoneDelegate = null;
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
        }

        public ObjectAssetLoader SetDoneDelegate(System.Action<object> del)
        {
            DoneDelegate = del;
            return this;
        }

        public bool IsDone
        {
            get
            {
                // Done as soon as Obj is set, or once Process has marked completion.
                return Obj!=null||Done;
            }
        }
        public object GetAsset
        {
            get
            {
                return Obj;
            }
        }
        
        bool isError = false;
        public bool IsError{
            get
            {
                return this.isError;
            }
        }

        protected internal void Process()
        {
            if( Request != null )
            {
                if( Request.isDone )
                {
                    // Unity gives a null assetBundle when creation fails. The delegate then
                    // receives null, which HttpAssetLoader treats as an error.
                    Obj = Request.assetBundle;
                    ResourceManager.UseAssetBundle(this.Name, (AssetBundle)Obj);
                    // The request is dropped once its bundle has been taken.
                    Request = null;
                    Done = true;
                    if( DoneDelegate != null )
                    {
                        DoneDelegate( Obj );
                    }
                }
            }
            else
            {
                isError = true;
                Done = true;
            }
        }
    }
}
