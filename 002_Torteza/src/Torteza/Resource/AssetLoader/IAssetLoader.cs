/*
 * Describes one asset load: done and error flags, the loaded object, its name, and Destroy.
 */
using UnityEngine;

namespace Torteza.Resource.AssetLoader
{
    public interface IAssetLoader
    {
        bool IsDone { get; }
        object GetAsset { get; }
        bool IsError { get; }
        string Name { get; }
        void Destroy();
    }
}
