/*
 * Describes a cache of byte arrays keyed by name, with register, get, existence check, single
 * delete and delete-all operations, plus IsNoVolatile.
 */
using UnityEngine;

namespace Torteza.Resource
{
    //キャッシュアクセスインターフェイス
    public interface ICacheAccess
    {
        //引数のデータをnameでキャッシュに登録。
        bool Regist(string name, byte[] data);

        //nameでキャッシュから取得
        byte[] Get(string name);

        //存在チェック
        bool Exists(string name);

        //キャッシュから削除
        void Delete(string name);

        //全削除
        void DeleteAll();

        bool IsNoVolatile();
    }
}
