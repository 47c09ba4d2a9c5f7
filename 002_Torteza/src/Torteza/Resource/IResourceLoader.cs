/*
 * Describes a loaded resource: done and error flags, its raw bytes, texture creation that defaults
 * to ARGB4444, and Dispose.
 */
using UnityEngine;

namespace Torteza.Resource
{
    public interface IResourceLoader
    {
        bool IsDone { get; }
        bool IsError { get; }

        byte[] Bytes { get; }

        Texture2D CreateImageTexture(TextureFormat format = TextureFormat.ARGB4444);
        void Dispose();
    }
}
