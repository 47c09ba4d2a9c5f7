/*
 * Maps the cache access calls onto files under ResourceManager's cache path. Saving, loading and
 * single deletes go through ResourceManager, while existence checks and clearing everything use
 * System.IO directly. IsNoVolatile is true, so FileCache.LoadList reloads its saved list for this
 * backend when a positive size is set.
 */
using System.IO;

namespace Torteza.Resource
{
    /// <summary>
    /// ストレージキャッシュにアクセスする
    /// </summary>
    public class CacheAccessStorage : ICacheAccess
    {
        public CacheAccessStorage()
        {
        }

        /// <summary>
        /// 登録する
        /// </summary>
        public bool Regist(string name, byte[] data)
        {
            return ResourceManager.SaveCache(name, data);
        }

        /// <summary>
        /// 呼び出す
        /// </summary>
        public byte[] Get(string name)
        {
            return ResourceManager.LoadCache(name);
        }

        /// <summary>
        /// 存在しているか
        /// </summary>
        public bool Exists(string name)
        {
            // The path is GetCachePath() and name joined with no separator added.
            return System.IO.File.Exists(ResourceManager.GetCachePath() + name);
        }

        /// <summary>
        /// 削除する
        /// </summary>
        public void Delete(string name)
        {
            ResourceManager.DeleteCache(name);
        }

        /// <summary>
        /// すべて削除する
        /// </summary>
        public void DeleteAll()
        {
            {
                // Every subdirectory is deleted recursively, then every top-level file, whether or
                // not FileCache lists them. Directory.GetDirectories throws if the cache path does
                // not exist.
                string[] dirEntries = Directory.GetDirectories(ResourceManager.GetCachePath());
                foreach (string entry in dirEntries)
                {
                    Directory.Delete(entry, true);
                }
            }
            {
                string[] filePaths = Directory.GetFiles(ResourceManager.GetCachePath());
                foreach (string path in filePaths)
                {
                    System.IO.File.Delete(path);
                }
            }
        }

        /// <summary>
        /// 不揮発性キャッシュですか
        /// </summary>
        public bool IsNoVolatile()
        {
            return true;
        }
    }
}
