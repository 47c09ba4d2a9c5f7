/*
 * Tracks named cache entries with their size, modification stamp, CRC32 hash, type and priority,
 * and stores their bytes through an ICacheAccess backend backed by memory or storage. Regist and
 * Delete keep the entry list and the running byte total cacheUse in step with the backend. A
 * positive size limit makes Shrink evict entries sorted by priority and then size. SaveList writes
 * the list, together with the two AppConfig last-modified stamps, through
 * ResourceManager.SaveCache, and LoadList reads it back for non-volatile backends, dropping
 * entries whose data is gone. MemoryCache and StorageCache each hold one static FileCache, while
 * File provides synchronous and thread-pool asynchronous file reads and writes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Torteza.Utility;

namespace Torteza.Resource
{
    /// <summary>
    /// ファイルキャッシュを行うクラス
    /// </summary>
    public class FileCache
    {
        /// <summary>
        /// キャッシュサイズを指定する
        /// </summary>
        /// <param name="size">
        /// キャッシュサイズ (バイト)
        /// 0 → サイズに関係なく、登録できない
        /// Other → キャッシュサイズ
        /// -1 → サイズ制限なし
        /// </param>
        public void SetCacheSize(int size)
        {
            // The size is stored before shrinking. Shrink ignores 0 and -1, so those values leave
            // existing entries in place, and 0 also makes every later Regist return false.
            cacheSize = size;
            Shrink(size);
        }

        /// <summary>
        /// ファイル登録
        /// </summary>
        /// <param name="name">ファイル名</param>
        /// <param name="modfied">ファイルの更新時間</param>
        /// <param name="data">ファイルの内容</param>
        public bool Regist(string name, string modfied, byte[] data)
        {
            if (cacheSize == 0)
            {
                return false;
            }

            // Negative sizes skip the limit entirely. Example: with a 1000-byte limit, 700 bytes
            // in use and 400 new bytes, 1100 exceeds 1000, so Shrink runs with a target of 600 and
            // keeps sorted entries only while they fit within 600.
            if (cacheSize > 0)
            {
                if (cacheUse + data.Length > cacheSize)
                {
                    // キャッシュ不足により、繰り返し削除
                    Shrink(cacheSize - data.Length);
                }
            }

                // The backend write happens before any list change, so a failed write leaves the
                // list and cacheUse untouched. Any shrink above has already taken effect, though.
                if (!NullObject.@_(cacheAccessObject, (c) => c.Regist(name, data)))
                {
                    return false;
                }

                // Only TypeStandard entries match. An entry of another type with the same name is
                // therefore left alone, and a new standard entry is added beside it.
                FileInfo info = fileList.Find((f) => f.Type == FileInfo.Types.TypeStandard &&  f.Name == name);
                if (info == null)
                {
                    FileInfo tmp = new FileInfo();
                    tmp.Name = name;
                    tmp.Modified = modfied;
                    tmp.Size = data.Length;
                    tmp.Hash = new CRC32().Update(data).GetValue();
                    tmp.Type = FileInfo.Types.TypeStandard;

                    fileList.Add(tmp);

                    cacheUse += data.Length;
                }
                else
                {
                    // Replacing an existing entry moves cacheUse by the change in size.
                    cacheUse += data.Length - info.Size;
                    info.Size = data.Length;
                    info.Modified = modfied;
                    info.Hash = new CRC32().Update(data).GetValue();
                }

                return true;
        }

        /// <summary>
        /// ファイル取得
        /// </summary>
        /// <param name="name">ファイル名</param>
        /// <returns>ファイルの内容</returns>
        public byte[] Get(string name)
        {
            // An entry must be listed for any data to be returned, even if the backend still holds
            // bytes under that name.
            FileInfo info = Find(name);
            if (info == null)
            {
                return null;
            }

            return Get(name, info);
        }

        /// <summary>
        /// ファイル取得
        /// </summary>
        /// <param name="name">ファイル名</param>
        /// <param name="info">ファイル情報</param>
        /// <returns>ファイルの内容</returns>
        public byte[] Get(string name, FileInfo info)
        {
            if (info == null)
            {
                return null;
            }

            // The info argument only gates the call; the data itself is fetched by name alone.
            return NullObject.@_(cacheAccessObject, (c) => c.Get(name));
        }

        /// <summary>
        /// ファイルの存在を確認する
        /// </summary>
        /// <param name="name">ファイル名</param>
        /// <returns>あるなら true, ないなら false</returns>
        public bool Exists(string name)
        {
            // Checks the entry list only, not the backend.
            return !(Find(name) == null);
        }

        /// <summary>
        /// ファイルを探す
        /// </summary>
        /// <param name="name">ファイル名</param>
        /// <returns>ファイル情報</returns>
        public FileInfo Find(string name)
        {
            return fileList.Find((f) => f.Type == FileInfo.Types.TypeStandard && f.Name == name);
        }

        /// <summary>
        /// ファイル削除
        /// </summary>
        /// <param name="name">ファイル名</param>
        public void Delete(string name)
        {
            FileInfo info = Find(name);
            if (info != null)
            {
                // Subtracts the size of the standard entry that was found. RemoveAll then drops
                // every entry with that name, whatever its type.
                cacheUse -= info.Size;

                fileList.RemoveAll((i) => i.Name == name);

                NullObject.@_(cacheAccessObject, (c) => c.Delete(name));
            }
        }

        /// <summary>
        /// ファイル削除 (すべて)
        /// </summary>
        public void DeleteAll()
        {
            // Backend data is deleted for every listed entry of any type before the list is
            // replaced. Backend data that was never listed stays in place.
            foreach (FileInfo info in fileList)
            {
                NullObject.@_(cacheAccessObject, (c) => c.Delete(info.Name));
            }

            fileList = new List<FileInfo>();

            cacheUse = 0;
        }


        /// <summary>
        /// ファイル情報クラス
        /// </summary>
        [System.Serializable]
        public class FileInfo
        {
            /// <summary>
            /// Regist only creates TypeStandard entries, and Find only matches them.
            /// </summary>
            public enum Types
            {
                TypeNone, TypeStandard, TypePack,
            };

            public FileInfo()
            {
                Name = string.Empty;
                Modified = string.Empty;
                Size = 0;
                Hash = 0;
                Type = Types.TypeNone;
            }

            /// <summary>
            /// Copies name, stamp, size, hash and type; Priority is left at its default of 0.
            /// </summary>
            public FileInfo(FileInfo Info)
            {
                Name = Info.Name;
                Modified = Info.Modified;
                Size = Info.Size;
                Hash = Info.Hash;
                Type = Info.Type;
            }

            public string Name { get; set; }
            public string Modified { get; set; }
            /// <summary>
            /// Derived from Name; for example, "voice/a.dat" gives "voice".
            /// </summary>
            public string Directory { get { return Path.GetDirectoryName(Name); } }
            public int Size { get; set; }       // バイト
            public long Hash { get; set; }
            public Types Type { get; set; }
            /// <summary>
            /// Shrink keeps lower values first. Regist never sets this, so entries it adds start at
            /// 0.
            /// </summary>
            public int Priority { get; set; }   // 0:大 , 100:小
        }

        /// <summary>
        /// cacheSize keeps its field default of 1,048,576 bytes until SetCacheSize is called.
        /// </summary>
        public FileCache(ICacheAccess cacheAccess, string name)
        {
            cacheAccessObject = cacheAccess;
            cacheName = name;
        }

        /// <summary>
        /// With no backend and a size of 0, Regist refuses every entry and LoadList returns false.
        /// </summary>
        public FileCache()
        {
            cacheAccessObject = null;
            cacheName = "null";
            cacheSize = 0;
        }

        public List<FileInfo> GetFileList()
        {
            // Returns the live list, so changes made by callers affect the cache, and deleting
            // entries while iterating it would throw.
            return fileList;
        }

        public List<FileInfo> GetWebFileList()
        {
            // Keeps entries whose name does not contain the asset bundle extension anywhere. The
            // result is the shared workFileList, cleared on each call, so a result held from an
            // earlier call changes too.
            List<FileInfo> fileInfoList = GetFileList();
            workFileList.Clear();
            foreach (FileInfo fileInfo in fileInfoList)
            {
                if (fileInfo.Name.IndexOf(AppConfig.AssetBundleExtension) == -1)
                {
                    workFileList.Add(fileInfo);
                }
            }
            return workFileList;
        }

        public bool SaveList()
        {
            Storage str = new Storage(44 + 104 * fileList.Count);
            str.init();
            // Layout: the count, the web stamp and the Unity stamp, then for each entry its name,
            // modified stamp, size, hash, type and priority. LoadList pops the values in exactly
            // this order, so the two methods must change together.
            str.pushInt(fileList.Count);
            str.pushString(AppConfig.WebResourceLastModified);
            str.pushString(AppConfig.UnityResourceLastModified);

            foreach (FileInfo info in fileList)
            {
                str.pushString(info.Name);
                str.pushString(info.Modified);
                str.pushInt(info.Size);
                str.pushLong(info.Hash);
                str.pushInt((int)info.Type);
                str.pushInt(info.Priority);
            }

            // The list file name is cacheName joined to "_filelist.txt", for example
            // "storage_filelist.txt", and it is written through ResourceManager.SaveCache whatever
            // the backend.
            if (!ResourceManager.SaveCache(cacheName + "_" + FileListSaveName, str.getBuff()))
            {
                return false;
            }
            return true;
        }

        public bool LoadList()
        {
            // Both a zero size and the -1 no-limit size return here, so a cache without a positive
            // limit never reloads its list.
            if (cacheSize <= 0)
            {
                // ロードする必要がない
                return false;
            }
            if (!NullObject.@_(cacheAccessObject, (c) => c.IsNoVolatile()))
            {
                // 不揮発性キャッシュではないので、Listファイルだけロードしても意味がない
                return false;
            }

            byte[] data = ResourceManager.LoadCache(cacheName + "_" + FileListSaveName);
            if (data == null)
            {
                return false;
            }

            try
            {
                // The usage is rebuilt only from files that still exist; any read error falls
                // through to false with an empty list.
                cacheUse = 0;

                Storage str = new Storage();
                str.init();
                str.setBuff(data);
                int size = str.popInt();
                AppConfig.WebResourceLastModified = str.popString();
                AppConfig.UnityResourceLastModified = str.popString();

                // With a count of 0, the existing list is kept, and the existence check below runs
                // over it.
                if (size > 0)
                {
                    fileList = new List<FileInfo>();

                    for (int i = 0; i < size; i++)
                    {
                        // Values are read in the order SaveList wrote them. Enum.Parse on the
                        // number string also accepts values not defined in Types, without
                        // throwing.
                        var tmp = new FileInfo
                        {
                            Name = str.popString(),
                            Modified = str.popString(),
                            Size = str.popInt(),
                            Hash = str.popLong(),
                            Type = (FileInfo.Types)Enum.Parse(typeof(FileInfo.Types), str.popInt().ToString()),
                            Priority = str.popInt()
                        };

                        fileList.Add(tmp);
                    }
                }

                if (fileList == null)
                {
                    fileList = new List<FileInfo>();
                    return false;
                }

                // Missing entries are only blanked inside the loop and removed after it, because
                // removing from a list during foreach would throw.
                foreach (FileInfo file in fileList)
                {
                    // リンクミスがないかチェック
                    if (!NullObject.@_(cacheAccessObject, (c) => c.Exists(file.Name)))
                    {
                        file.Name = string.Empty;
                    }
                    else
                    {
                        cacheUse += file.Size;
                    }
                }

                // リンク切れはリストから削除する
                fileList.RemoveAll((info)=>info.Name==string.Empty);

                return true;
            }
            catch (Exception)
            {
                // Any exception, such as from a truncated list file, resets the list and the
                // method returns false.
                fileList = new List<FileInfo>();
            }
            return false;
        }

        // ログ用
        public string GetListString()
        {
            string str = string.Empty;
            foreach (FileInfo file in fileList)
            {
                str += file.Name + "\n";
            }
            return str;
        }

        /// <summary>
        /// Keeps entries in order of priority, then smallest size, until targetSize would be
        /// exceeded. From the first entry that does not fit, it drops that entry and every entry
        /// after it, with its stored data. A target of 0 or less, or one at or above the current
        /// use, does nothing.
        /// </summary>
        private int Shrink(int targetSize)
        {
            // A non-positive target leaves every entry in place.
            if (targetSize <= 0)
            {
                return cacheUse;
            }
            if (targetSize >= cacheUse)
            {
                return cacheUse;
            }

            // priorityの値、サイズを元にソートする
            List<FileInfo> cloneFileList = new List<FileInfo>(fileList);
            // Sorts ascending by Priority, then by Size. For example, A (priority 0, 300 bytes), B
            // (0, 100) and C (10, 50) sort as B, A, C.
            cloneFileList.Sort((FileInfo l, FileInfo r) =>
            {
                if(l.Priority == r.Priority)
                {
                    return l.Size - r.Size;
                }
                return l.Priority - r.Priority;
            });

            int newCacheUse = 0;
            bool isRegist = true;

            // Continuing the example with a target of 420: B brings the total to 100, A brings it
            // to 400, and C would make 450, which exceeds 420, so C is dropped.
            foreach (var fileInfo in cloneFileList)
            {
                if (isRegist)
                {
                    // The sum is done in long, so a large entry size cannot overflow int in the
                    // comparison.
                    long cacheUse64 = (long)newCacheUse + (long)fileInfo.Size;
                    if (cacheUse64 > targetSize)
                    {
                        // ここからは登録しない
                        isRegist = false;
                    }
                    else
                    {
                        newCacheUse += fileInfo.Size;
                    }
                }
                if (!isRegist)
                {
                    // ソート済みリストなので、
                    // ここで削除できるリストを削除する
                    fileList.Remove(fileInfo);
                    NullObject.@_(cacheAccessObject, (c) => c.Delete(fileInfo.Name));
                }
            }

            // cacheUse becomes the total of the kept entries only.
            cacheUse = newCacheUse;

            return cacheUse;
        }

        static readonly string FileListSaveName = "filelist.txt";
        private ICacheAccess cacheAccessObject;
        private string cacheName = string.Empty;

        /// <summary>
        /// The default limit is 1,048,576 bytes.
        /// </summary>
        private int cacheSize = 1024 * 1024;
        private int cacheUse;

        private List<FileInfo> fileList = new List<FileInfo>();
        /// <summary>
        /// Reused by GetWebFileList for every call instead of allocating a new list.
        /// </summary>
        private List<FileInfo> workFileList = new List<FileInfo>();
    }

    /// <summary>
    /// メモリキャッシュクラス
    /// </summary>
    public static class MemoryCache
    {
        /// <summary>
        /// Until Init runs, the cache has no backend and keeps the default 1,048,576-byte size.
        /// </summary>
        public static FileCache cache = new FileCache(null, string.Empty);
        public static void Init(int size)
        {
            // Init replaces the whole cache and sets the size before LoadList. For this volatile
            // backend, LoadList returns false without reading anything.
            cache = new FileCache(new CacheAccessMemory(), "memory");
            cache.SetCacheSize(size);
            cache.LoadList();
        }
    }

    /// <summary>
    /// ストレージキャッシュクラス
    /// </summary>
    public static class StorageCache
    {
        /// <summary>
        /// Selectors for DeleteByType; each one picks entries by name prefix.
        /// </summary>
        public const int TYPE_UNITY = 0;
        public const int TYPE_VOICE = 1;
        public const int TYPE_CARD  = 2;
        public static FileCache cache = new FileCache(null, string.Empty);
        public static void Init(int size)
        {
            // The backend is non-volatile, so LoadList reloads the saved list when the size is
            // positive.
            cache = new FileCache(new CacheAccessStorage(), "storage");
            cache.SetCacheSize(size);
            cache.LoadList();
        }

        public static void DeleteAll() {
            // Removes only the voice/, bgm/ and se/ entries; card/ entries and all other entries
            // stay.
            DeleteByType(TYPE_UNITY);
        }

        public static void DeleteByType(int type) {
            if (cache != null) {
                List<FileCache.FileInfo> fileList = cache.GetFileList();
                List<string> list = new List<string>();
                foreach (FileCache.FileInfo info in fileList) {
                    // An unknown type matches nothing, but the list is still saved below.
                    switch (type) {
                    case TYPE_UNITY:
                        if (info.Name.StartsWith("voice/")
                            || info.Name.StartsWith("bgm/")
                            || info.Name.StartsWith("se/")) {
                            list.Add(info.Name);
                        }
                        break;
                    case TYPE_VOICE:
                        if (info.Name.StartsWith("voice/")) {
                            list.Add(info.Name);
                        }
                        break;
                    case TYPE_CARD:
                        if (info.Name.StartsWith("card/")) {
                            list.Add(info.Name);
                        }
                        break;
                    default:
                        break;
                    }
                }
                // Names are collected first because cache.Delete changes the same live list that
                // the loop above walks.
                foreach (string path in list) {
                    cache.Delete(path);
                }
                // Saved even when nothing was removed.
                cache.SaveList();
            }
        }
    }

    /// <summary>
    /// ファイルクラス
    /// </summary>
    public class File
    {

        /// <summary>
        /// 一括ロード
        /// </summary>
        /// <param name="filename">ファイル名</param>
        /// <returns>ロードバッファ</returns>
        public static byte[] Load(string filename)
        {
            return Load(filename, 0, 0);
        }

        /// <summary>
        /// A count of 0 or less reads the whole file length. offset is the starting position in the
        /// returned buffer, not a position in the file.
        /// </summary>
        public static byte[] Load(string filename, int offset, int count)
        {
            byte[] bytes = null;
            int readsize = count;

            try
            {
                using (FileStream fs = System.IO.File.Open(filename, FileMode.Open, FileAccess.Read))
                {
                    if (count <= 0)
                    {
                        readsize = (int)fs.Length;
                    }
                    bytes = new byte[readsize];
                    int rsize = fs.Read(bytes, offset, readsize);

                    fs.Close();

                    // A short read still returns the buffer, with the unread bytes left at zero.
                    if (rsize < readsize)
                    {
                        // 読み込みに失敗した
                    }
                }
            }
            catch (Exception)
            {
                // 読み込みに失敗した
                bytes = null;
            }

            return bytes;
        }

        public static bool TextSave(string filename, string data)
        {
            var dirInfo = Path.GetDirectoryName (filename);
            if (!Directory.Exists (dirInfo)) {
                Directory.CreateDirectory (dirInfo);
            }

            bool ret = true;

            try {
                // 保存場所（パス）およびファイル名を指定し、書き込み用のファイルを作成
                StreamWriter sw = System.IO.File.CreateText(filename);

                // テキストファイルへ書き込む
                sw.Write(data);

                // ファイルを閉じる
                sw.Close();
            }catch(Exception)
            {
                // Any exception during create or write makes the result false.
                ret = false;
            }finally
            {
            }

            return ret;
        }

        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="filename">ファイル名</param>
        /// <param name="data">書き込むデータ</param>
        /// <returns>true/false 成否</returns>
        public static bool Save(string filename, byte[] data)
        {
            var dirInfo = Path.GetDirectoryName (filename);
            if (!Directory.Exists (dirInfo)) {
                Directory.CreateDirectory (dirInfo);
            }

            bool ret = true;

            // The file is opened outside the try, so a failure to open throws to the caller
            // instead of returning false.
            using (FileStream fs = System.IO.File.Open(filename, FileMode.Create, FileAccess.Write))
            {
                try {
                    fs.Write(data, 0, data.Length);
                    fs.Close();
                }catch(Exception)
                {
                    // 書き込みに失敗した
                    ret = false;
                }finally
                {
                    fs.Close();
                }
            }

            return ret;
        }

        public static void Delete(string name)
        {
            // System.IO.File.Delete does not throw when the file does not exist.
            System.IO.File.Delete(name);
        }

        public static IFileAsyncAccess LoadAsync(string name)
        {
            // Returns at once; callers poll IsDone and then read IsError and Bytes.
            return new FileAsyncLoad(name).AsyncObject;
        }

        public static IFileAsyncAccess SaveAsync(string name, byte[] data)
        {
            return new FileAsyncSave(name, data).AsyncObject;
        }

        /// <summary>
        /// ファイルへの非同期アクセスインターフェース
        /// </summary>
        public interface IFileAsyncAccess
        {
            /// <summary>
            /// 非同期アクセスが完了したかどうか？
            /// </summary>
            /// <returns>true:完了/false:未完了</returns>
            bool IsDone { get; }

            /// <summary>
            /// 非同期アクセス失敗したかどうか？
            /// </summary>
            /// <returns>true:失敗/false:失敗無し</returns>
            bool IsError { get; }

            /// <summary>
            /// 読み込んだファイルのデータ
            /// </summary>
            byte[] Bytes { get; }
        }

        /// <summary>
        /// ファイルの非同期アクセスオブジェクト
        /// </summary>
        private class FileAsyncAccessObject
            : IFileAsyncAccess
        {
            /// <summary>
            /// 非同期アクセスが完了したかどうか？
            /// </summary>
            /// <returns>true:完了/false:未完了</returns>
            public bool IsDone { get { return this._IsDone; } }

            /// <summary>
            /// 非同期アクセスが失敗しているかどうか？
            /// </summary>
            /// <returns>true:失敗/false:失敗無し</returns>
            public bool IsError { get { return this._IsError; } }

            /// <summary>
            /// 読み込んだファイルのデータ
            /// </summary>
            public byte[] Bytes { get { return this._Data; } }

            // 完了フラグ
            protected internal bool _IsDone = false;

            // 失敗フラグ
            protected internal bool _IsError = false;

            // 読み込んだファイルのデータ
            protected internal byte[] _Data = null;
        }

        /// <summary>
        /// ファイル非同期読み込みクラス
        /// </summary>
        private class FileAsyncLoad
        {
            /// <summary>
            /// 非同期操作オブジェクト
            /// </summary>
            public FileAsyncAccessObject AsyncObject { get; set; }

            /// <summary>
            /// ファイル読み込み
            /// </summary>
            /// <param name="filename">ファイル名</param>
            public FileAsyncLoad(string filename)
            {
                // BeginInvoke runs Load on a thread-pool thread, and the delegate is passed as
                // state so LoadEnd can call EndInvoke on it.
                Func<string, byte[]> asyncMethod = new Func<string, byte[]>(this.Load);
                this.AsyncObject = new FileAsyncAccessObject();

                // AsyncObject is created before BeginInvoke, so it already exists when LoadEnd
                // runs.
                asyncMethod.BeginInvoke(filename, this.LoadEnd, asyncMethod);
            }

            /// <summary>
            /// ファイル読み込み
            /// </summary>
            /// <param name="filename">読み込みファイル名</param>
            /// <returns>ロードバッファ</returns>
            private byte[] Load(string filename)
            {
                return File.Load(filename, 0, 0);
            }

            /// <summary>
            /// ファイル読み込み完了処理
            /// </summary>
            /// <param name="ar">非同期処理結果</param>
            private void LoadEnd(IAsyncResult ar)
            {
                Func<string, byte[]> callbackDelegate = ar.AsyncState as Func<string, byte[]>;
                byte[] data = callbackDelegate.EndInvoke(ar);
                this.AsyncObject._Data = data;
                // A null result, which File.Load returns after any exception, becomes an error.
                // IsDone is set after the data and the error flag.
                this.AsyncObject._IsError = (data == null);
                this.AsyncObject._IsDone = true;
            }
        }

        /// <summary>
        /// ファイル非同期書き込みクラス
        /// </summary>
        private class FileAsyncSave
        {
            /// <summary>
            /// 非同期操作オブジェクト
            /// </summary>
            public FileAsyncAccessObject AsyncObject { get; set; }

            /// <summary>
            /// ファイル非同期書き込み
            /// </summary>
            /// <param name="filename">ファイル名</param>
            /// <param name="data">書き込みファイルデータ</param>
            public FileAsyncSave(string filename, byte[] data)
            {
                Func<string, byte[], bool> asyncMethod = new Func<string, byte[], bool>(this.Save);
                this.AsyncObject = new FileAsyncAccessObject();
                // As with loading, AsyncObject exists before the save starts, and the delegate
                // travels as state for SaveEnd.
                asyncMethod.BeginInvoke(filename, data, this.SaveEnd, asyncMethod);
            }

            /// <summary>
            /// ファイル書き込み
            /// </summary>
            /// <param name="filename">書き込みファイル名</param>
            /// <param name="data">書き込みファイルデータ</param>
            /// <returns>true:成功, false:失敗</returns>
            private bool Save(string filename, byte[] data)
            {
                return File.Save(filename, data);
            }

            /// <summary>
            /// ファイル書き込み完了時に使用するコールバックメソッド
            /// </summary>
            /// <param name="ar"> 非同期処理の状態 </param>
            private void SaveEnd(IAsyncResult ar)
            {
                Func<string, byte[], bool> callbackDelegate = ar.AsyncState as Func<string, byte[], bool>;
                // A save that throws (the file cannot be opened) ends as an error here, on the
                // pool thread, instead of leaving the access unfinished.
                bool bRet = false;
                try
                {
                    bRet = callbackDelegate.EndInvoke(ar);
                }
                catch (Exception)
                {
                }
                // IsDone is set after the error flag.
                this.AsyncObject._IsError = !bRet;
                this.AsyncObject._IsDone = true;
            }
        }
    }
}
