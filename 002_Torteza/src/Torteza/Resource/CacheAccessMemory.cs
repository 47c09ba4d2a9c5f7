/*
 * Keeps cached data in an in-process dictionary keyed by name, so every entry is lost with the
 * object, and IsNoVolatile reports false.
 */
using System.Collections.Generic;

namespace Torteza.Resource
{
    /// <summary>
    /// メモリキャッシュにアクセスする
    /// </summary>
    public class CacheAccessMemory : ICacheAccess
    {
        Dictionary<string, byte[]> dataList;

        public CacheAccessMemory()
        {
            Init();
        }

        private void Init()
        {
            dataList = new Dictionary<string, byte[]>();
        }

        /// <summary>
        /// 登録する
        /// </summary>
        public bool Regist(string name, byte[] data)
        {
            // Assigning through the indexer replaces any data already stored under the same name
            // instead of throwing.
            dataList[name] = data;

            return true;
        }

        /// <summary>
        /// 呼び出す
        /// </summary>
        public byte[] Get(string name)
        {
            byte[] data;
            // A missing name returns null, because TryGetValue leaves the out value at its
            // default.
            dataList.TryGetValue(name, out data);
            return data;
        }

        /// <summary>
        /// 存在しているか
        /// </summary>
        public bool Exists(string name)
        {
            return dataList.ContainsKey(name);
        }

        /// <summary>
        /// 削除する
        /// </summary>
        public void Delete(string name)
        {
            // Removing a name that is not present does nothing.
            dataList.Remove(name);
        }

        /// <summary>
        /// すべてを削除する
        /// </summary>
        public void DeleteAll()
        {
            // A fresh dictionary replaces the old one instead of clearing it.
            Init();
        }

        /// <summary>
        /// 不揮発性キャッシュですか
        /// NOTE: 今のところメモリキャッシュは揮発性のキャッシュしかない
        /// </summary>
        public bool IsNoVolatile()
        {
            return false;
        }
    }
}
