/*
 * Serializes values big-endian into a fixed-size byte buffer and saves them to a file with an
 * 8-byte checksum appended, or loads such a file, verifies it, and reads the values back. One
 * cursor, point, serves both writing and reading, and the state field decides which calls work:
 * READY allows pushes, save, saveoverwrite and load, while STORE allows pops. STORE is set by a
 * successful save or load, or by setBuff. Overflow, checksum mismatch and exceptions during save
 * or load move state to an error code, after which pushes and pops do nothing and pops return
 * default values. Values must be popped in the same order and types they were pushed.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace Torteza.Utility
{
    /// <summary>
    /// Sephirothストレージ格納クラス
    /// </summary>
    public class Storage
    {
        //---- 定数宣言 ----
        /// <summary>
        /// デフォルトバッファサイズ
        /// </summary>
        public const int WLSTRAGE_DEFAULT_BUFFER_SIZE = 0x100000;

        /// <summary>
        /// デフォルトストレージ名
        /// </summary>
        public const string WLSTRAGE_DEFAULT_STRAGE_NAME = "saveData.bin";

        /// <summary>
        /// 文字列Endコード
        /// </summary>
        public const byte WLSTRAGE_STRING_ENDCODE = 0x00;

        /// <summary>
        /// ステートエラー
        /// </summary>
        public const int WLSTRAGE_STATE_ERROR = -1;

        /// <summary>
        /// ロードエラー
        /// </summary>
        public const int WLSTRAGE_STATE_ERROR_LOAD = -2;

        /// <summary>
        /// CRCエラー
        /// </summary>
        public const int WLSTRAGE_STATE_ERROR_CRC = -3;

        /// <summary>
        /// セーブエラー
        /// </summary>
        public const int WLSTRAGE_STATE_ERROR_SAVE = -4;

        /// <summary>
        /// ステートない
        /// </summary>
        public const int WLSTRAGE_STATE_NONE = 0;

        /// <summary>
        /// ステートレディ
        /// </summary>
        public const int WLSTRAGE_STATE_READY = 1;

        /// <summary>
        /// ステート格納済み
        /// </summary>
        public const int WLSTRAGE_STATE_STORE = 2;

        //---- メンバ  ----
        private byte[] buff;
        /// <summary>
        /// Shared cursor: pushes write at it and pops read at it, each moving it forward by the
        /// bytes used; load and setBuff reset it to 0.
        /// </summary>
        private int point;
        /// <summary>
        /// File path used by File.Exists, File.Open and File.ReadAllBytes; a relative name resolves
        /// against the process working directory.
        /// </summary>
        private string strageName;
        /// <summary>
        /// Holds one of the WLSTRAGE_STATE_ values; every error value blocks both pushes and pops.
        /// </summary>
        private int state;
        /// <summary>
        /// Checksum engine reused by save, saveoverwrite and load, each of which calls Initialize
        /// before Update.
        /// </summary>
        private CRC32 crc;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public Storage()
        {
            crc = new CRC32();
            // The default buffer is 0x100000 = 1,048,576 bytes, so up to 1,048,568 bytes of pushed
            // data still leave room for the 8-byte checksum.
            buffInit(WLSTRAGE_DEFAULT_BUFFER_SIZE);
            setStrageName(WLSTRAGE_DEFAULT_STRAGE_NAME);
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="buffSize">バッファサイズ</param>
        public Storage(int buffSize)
        {
            crc = new CRC32();
            // buffSize bounds the pushed data plus the 8-byte checksum that save appends; a
            // negative size makes the array allocation throw.
            buffInit(buffSize);
            setStrageName(WLSTRAGE_DEFAULT_STRAGE_NAME);
        }

        /// <summary>
        /// バッファ初期化
        /// </summary>
        /// <param name="buffSize">バッファサイズ</param>
        private void buffInit(int buffSize)
        {
            buff = null;
            buff = new byte[buffSize];
            // A fresh buffer starts READY with the cursor at 0, the only state in which pushes,
            // save and load proceed.
            state = WLSTRAGE_STATE_READY;
            point = 0;
        }

        /// <summary>
        /// リリース
        /// </summary>
        public void release()
        {
            // Afterwards save and load return false because the state is NONE, and no public
            // method allocates a new buffer.
            buff = null;
            point = 0;
            state = WLSTRAGE_STATE_NONE;
            crc = null;
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public void init()
        {
            // Only the name is reset; buffer contents, cursor and state stay as they are.
            setStrageName(WLSTRAGE_DEFAULT_STRAGE_NAME);
        }

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="strName"></param>
        public void init(string strName)
        {
            setStrageName(strName);
        }

        /// <summary>
        /// ストレージ名設定
        /// </summary>
        /// <param name="strName">ストレージ名</param>
        private void setStrageName(string strName)
        {
            // This is the file path used by save and load. save and saveoverwrite create its
            // directory where the name has one; a bare name such as the default is saved as is.
            this.strageName = strName;
        }

        public void checkState(int id)
        {
            switch (state)
            {
                case WLSTRAGE_STATE_ERROR:
                    break;
                case WLSTRAGE_STATE_ERROR_LOAD:
                    break;
                case WLSTRAGE_STATE_ERROR_CRC:
                    break;
                case WLSTRAGE_STATE_ERROR_SAVE:
                    break;
                case WLSTRAGE_STATE_NONE:
                    break;
                case WLSTRAGE_STATE_READY:
                    break;
                case WLSTRAGE_STATE_STORE:
                    break;
            }
        }

        /// <summary>
        /// ステート取得
        /// </summary>
        /// <returns>ステートを返す</returns>
        public int getState()
        {
            // Pushes return nothing and failed pops return defaults, so this state is the only way
            // to learn that a sequence of calls failed.
            return state;
        }

        /// <summary>
        /// バッファ取得
        /// </summary>
        /// <returns>バッファを返す</returns>
        public byte[] getBuff()
        {
            // Returns the live array, not a copy; its length is the whole buffer, or the file
            // after load, not the cursor position.
            return buff;
        }

        public void setBuff(byte[] temp)
        {
            // Keeps a copy of temp, so later changes to the caller's array don't reach the reads.
            // No checksum is checked or removed, and pushes are refused afterwards because the
            // state becomes STORE.
            buff = new byte[temp.Length];
            temp.CopyTo(buff, 0);
            state = WLSTRAGE_STATE_STORE;
            point = 0;
        }

        /// <summary>
        /// セーブ
        /// </summary>
        public bool save()
        {
            bool ret = false;
            //ストレージ名は取っている？
            //ファイルネームは取っている？
            if (state != WLSTRAGE_STATE_READY) return ret;//バッファがない！

            try
            {
                //CRC値計算
                //CRC計算
                crc.Initialize();
                // The checksum covers only the pushed bytes, buff[0] up to point, not the unused
                // rest of the buffer.
                crc.Update(buff, 0, point);
                // load recomputes over everything except the last 8 bytes, so the checksum must be
                // the final field. At least 8 free bytes must remain in buff for it, or nothing is
                // saved.
                long val = crc.GetValue();

                //保存するデータの後ろにCRC値をくっつける
                pushLong(val);
                // pushLong reports overflow only by setting state to ERROR, so the state is
                // checked again here; in that case no checksum was written.
                if (state != WLSTRAGE_STATE_READY) return ret;

                //ディレクトリあるか
                string path_sub = Path.GetDirectoryName(strageName);
                if (!string.IsNullOrEmpty(path_sub) && !Directory.Exists(path_sub))
                {
                    Directory.CreateDirectory(path_sub);
                }

                //既にファイルが生成されているか
                if (File.Exists (strageName)) {
                    // The checksum comes off again, so the data can still be saved another way.
                    point -= sizeof(long);
                    return false;
                }
                
                BinaryWriter bWrtr = new BinaryWriter(File.Open(strageName, FileMode.Create));
                try
                {
                    // Only the first point bytes are written, so the file holds the data plus the
                    // checksum and none of the unused buffer tail.
                    bWrtr.Write(buff, 0, point);
                }
                finally
                {
                    if (null != bWrtr)
                        bWrtr.Dispose();
                }

                //ステート変更
                state = WLSTRAGE_STATE_STORE;

                // After a successful save the state is STORE, so further pushes and saves are
                // refused. Pops would start at the cursor, which is now at the end, unless
                // testClearPoint rewinds it.
                ret = true;
            }
            catch (Exception ex)
            {
                // Any exception from directory creation, opening or writing ends here; ERROR_SAVE
                // then blocks save, load, pushes and pops.
                state = WLSTRAGE_STATE_ERROR_SAVE;
            }

            return ret;
        }


        /// <summary>
        /// Follows the same steps as save, except that FileMode.Create replaces an existing file
        /// instead of returning false.
        /// </summary>
        public bool saveoverwrite()
        {
            bool ret = false;
            //ストレージ名は取っている？
            //ファイルネームは取っている？
            if (state != WLSTRAGE_STATE_READY) return ret;//バッファがない！

            try
            {
                //CRC値計算
                //CRC計算
                crc.Initialize();
                crc.Update(buff, 0, point);
                long val = crc.GetValue();

                //保存するデータの後ろにCRC値をくっつける
                pushLong(val);
                if (state != WLSTRAGE_STATE_READY) return ret;

                //ディレクトリあるか
                string path_sub = Path.GetDirectoryName(strageName);
                if (!string.IsNullOrEmpty(path_sub) && !Directory.Exists(path_sub))
                {
                    Directory.CreateDirectory(path_sub);
                }

                // The using block closes the file even if Write throws, before the catch sets
                // ERROR_SAVE.
                using (BinaryWriter bWrtr = new BinaryWriter(File.Open(strageName, FileMode.Create)))
                {
                    bWrtr.Write(buff, 0, point);
                }

                //ステート変更
                state = WLSTRAGE_STATE_STORE;

                ret = true;
            }
            catch (Exception ex)
            {
                state = WLSTRAGE_STATE_ERROR_SAVE;
            }

            return ret;
        }

        /// <summary>
        /// ロード
        /// </summary>
        public bool load()
        {
            bool ret = false;
            //ストレージ名は取っている？
            //ファイルネームは取っている？
            if (state != WLSTRAGE_STATE_READY) return ret;//バッファがない！

            // A missing file returns false but leaves the state READY, so the same object can
            // still be filled and saved.
            if (!File.Exists(strageName))
            {
                return ret;//ファイルネームが間違っている
            }

            try
            {
                int length = 0;
                
                // The file replaces the buffer entirely, so the file's length, not the
                // constructor's buffSize, bounds later pops.
                buff = File.ReadAllBytes(strageName);
                length = buff.Length;
                
                // The state must be STORE before the popLong below, which refuses to read in any
                // other state.
                state = WLSTRAGE_STATE_STORE;

                //バッファ位置を後ろから８バイト動かす
                point = length - 8;

                //CRC値計算
                crc.Initialize();
                crc.Update(buff, 0, point);//後ろからセーブデータ分を8Byte引いた値のところまで

                //保存されているCRC値取得して
                long readcrc = popLong();
                point = 0;

                //比較
                if (readcrc != crc.GetValue())
                {
                    // After a mismatch every later pop returns its default value, because the
                    // state is no longer STORE.
                    state = WLSTRAGE_STATE_ERROR_CRC;
                }
                else
                {
                    ret = true;
                }

                point = 0;
            }
            catch (Exception ex)
            {
                // Any exception while reading or checking ends here, and ERROR_LOAD blocks all
                // pops.
                state = WLSTRAGE_STATE_ERROR_LOAD;
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// バッファオーバフローチェック
        /// </summary>
        /// <param name="ip">想定加算値</param>
        private bool checkBufferFlow(int ip)
        {
            bool ret = true;
            // Example: with a 16-byte buffer and point at 12, a 4-byte request gives 16 and
            // passes, while a 5-byte request gives 17 and fails.
            int chk_sum = point + ip;

            if (chk_sum > buff.Length)
            {
                // Setting ERROR here means one overflow blocks every later push and pop, not just
                // this one.
                state = WLSTRAGE_STATE_ERROR;
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Pushパラメータチェック
        /// </summary>
        private bool checkPushParam()
        {
            bool ret = false;
            // Pushes work only in READY, before any save, load or setBuff.
            if (state == WLSTRAGE_STATE_READY)
            {
                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// Popパラメータチェック
        /// </summary>
        /// <returns></returns>
        private bool checkPopParam()
        {
            bool ret = false;
            // Pops work only in STORE, after a successful load or save, or after setBuff.
            if(state == WLSTRAGE_STATE_STORE)
            {
                ret = true;
            }
            return ret; 
        }

        /// <summary>
        /// long型格納
        /// </summary>
        /// <param name="prm">long型</param>
        public void pushLong(long prm)
        {
            int size = sizeof(long);
            if (false == checkBufferFlow(size)) return;
            if (false == checkPushParam()) return;

            // Stores the most significant byte first: 0x0102030405060708 becomes 01 02 03 04 05 06
            // 07 08.
            buff[point + 0] = (byte)((prm >> 56) & 0xFF);
            buff[point + 1] = (byte)((prm >> 48) & 0xFF);
            buff[point + 2] = (byte)((prm >> 40) & 0xFF);
            buff[point + 3] = (byte)((prm >> 32) & 0xFF);
            buff[point + 4] = (byte)((prm >> 24) & 0xFF);
            buff[point + 5] = (byte)((prm >> 16) & 0xFF);
            buff[point + 6] = (byte)((prm >> 8) & 0xFF);
            buff[point + 7] = (byte)((prm >> 0) & 0xFF);

            point += size;
        }



        /// <summary>
        /// int型格納
        /// </summary>
        /// <param name="prm">int型格納</param>
        public void pushInt(int prm)
        {
            int size = sizeof(int);
            if (false == checkBufferFlow(size)) return;
            if (false == checkPushParam()) return;

            // Also big-endian: 0x01020304 becomes 01 02 03 04, and a negative value keeps its
            // two's-complement bytes, so -1 becomes FF FF FF FF.
            buff[point + 0] = (byte)((prm >> 24) & 0xFF);
            buff[point + 1] = (byte)((prm >> 16) & 0xFF);
            buff[point + 2] = (byte)((prm >> 8) & 0xFF);
            buff[point + 3] = (byte)((prm >> 0) & 0xFF);

            point += size;
        }

        /// <summary>
        /// short型格納
        /// </summary>
        /// <param name="prm">short型</param>
        public void pushShort(short prm)
        {
            int size = sizeof(short);
            if (false == checkBufferFlow(size)) return;
            if (false == checkPushParam()) return;

            // High byte first: -2 is stored as FF FE.
            buff[point + 0] = (byte)((prm >> 8) & 0xFF);
            buff[point + 1] = (byte)((prm >> 0) & 0xFF);

            point += size;
        }


        /// <summary>
        /// bool型格納
        /// </summary>
        /// <param name="prm">bool型格納</param>
        public void pushBoolean(bool prm)
        {
            byte set = (byte)0;
            // true is stored as the byte 1 and false as 0.
            if (prm == true)
            {
                set = (byte)1;
            }
            pushByte(set);
        }


        /// <summary>
        ///  byte型格納
        /// </summary>
        /// <param name="prm">byte型</param>
        public void pushByte(byte prm)
        {
            int size = sizeof(byte);
            if (false == checkBufferFlow(size)) return;
            if (false == checkPushParam()) return;

            buff[point] = (byte)((prm >> 0) & 0xFF);

            point += size;
        }

        /// <summary>
        /// String型格納
        /// </summary>
        /// <param name="str">String型</param>
        public void pushString(String str)
        {
            // Stored as UTF-8 bytes followed by one zero byte, so "ab" takes 3 bytes. popString
            // stops at the first zero byte, so a string containing U+0000 comes back cut at that
            // point.
            byte[] temp = System.Text.Encoding.UTF8.GetBytes(str);
            pushByteArray(temp, temp.Length);

            int size = sizeof(byte);
            // If the text fits but the terminator doesn't, the text bytes stay in the buffer
            // without a terminator and the state becomes ERROR.
            if (false == checkBufferFlow(size)) return;
            if (false == checkPushParam()) return;

            buff[point] = WLSTRAGE_STRING_ENDCODE;
            point += size;
        }

        /// <summary>
        /// バイト配列を格納
        /// </summary>
        /// <param name="bAry">バイト配列</param>
        public void pushByteArray(byte[] bAry)
        {
            pushByteArray(bAry, bAry.Length);
        }

        /// <summary>
        /// バイト配列格納
        /// </summary>
        /// <param name="bAry">バイト配列</param>
        /// <param name="length">格納バイト数</param>
        public void pushByteArray(byte[] bAry, int length)
        {
            // Copies the first length bytes of bAry; a length of 0 writes nothing and leaves the
            // cursor where it was.
            int size = length;
            if (false == checkBufferFlow(size)) return;
            if (false == checkPushParam()) return;


            for (int i = 0; i < length; i++)
            {
                buff[point + i] = bAry[i];
            }

            point += size;
        }


        /// <summary>
        /// long型出力
        /// </summary>
        /// <returns>long型を返す</returns>
        public long popLong()
        {
            long ret = 0;
            int size = sizeof(long);
            if (false == checkBufferFlow(size)) return ret;
            if (false == checkPopParam()) return ret;


            // Rebuilds the value from the big-endian bytes pushLong wrote. After an overflow or
            // outside STORE it returns 0 without moving the cursor, which looks the same as a
            // stored 0 unless getState is checked.
            ret = ((long)(buff[point] & 0xFF) << 56);
            ret |= ((long)(buff[point + 1] & 0xFF) << 48);
            ret |= ((long)(buff[point + 2] & 0xFF) << 40);
            ret |= ((long)(buff[point + 3] & 0xFF) << 32);
            ret |= ((long)(buff[point + 4] & 0xFF) << 24);
            ret |= ((long)(buff[point + 5] & 0xFF) << 16);
            ret |= ((long)(buff[point + 6] & 0xFF) << 8);
            ret |= ((long)(buff[point + 7] & 0xFF) << 0);

            point += size;

            return ret;
        }

        /// <summary>
        /// int型出力
        /// </summary>
        /// <returns>int型を返す</returns>
        public int popInt()
        {
            int ret = 0;
            int size = sizeof(int);
            if (false == checkBufferFlow(size)) return ret;
            if (false == checkPopParam()) return ret;


            // A first byte of 0x80 or more gives a negative int, matching what pushInt stored.
            ret = ((buff[point] & 0xFF) << 24);
            ret |= ((buff[point + 1] & 0xFF) << 16);
            ret |= ((buff[point + 2] & 0xFF) << 8);
            ret |= ((buff[point + 3] & 0xFF) << 0);

            point += size;

            return ret;
        }

        /// <summary>
        /// Short型出力
        /// </summary>
        /// <returns>short型を返す</returns>
        public short popShort()
        {
            short ret = 0;
            int size = sizeof(short);
            if (false == checkBufferFlow(size)) return ret;
            if (false == checkPopParam()) return ret;

            // Rebuilds the value from the two bytes pushShort stored, high byte first.
            ret = (short)((buff[point] & 0xFF) << 8);
            ret |= (short)((buff[point + 1] & 0xFF) << 0);
            point += size;

            return ret;

        }


        /// <summary>
        /// bool型出力
        /// </summary>
        /// <returns>bool型を返す</returns>
        public bool popBoolean()
        {
            bool ret = false;
            byte prm = 0x00;
            prm = popByte();
            // Only exactly 1 reads as true; 0, any other byte, and the 0 a failed pop returns all
            // read as false.
            if (prm == 0x01)
            {
                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// byte型出力
        /// </summary>
        /// <returns>byte型を返す</returns>
        public byte popByte()
        {
            byte ret = 0;
            int size = sizeof(byte);
            if (false == checkBufferFlow(size)) return ret;
            if (false == checkPopParam()) return ret;

            ret = (byte)((buff[point] & 0xFF) << 0);
            point += size;

            return ret;
        }


        /// <summary>
        /// String型出力
        /// </summary>
        /// <returns>String型を返す</returns>
        public String popString()
        {
            String ret = null;
            int size;
            int length = 0;
            bool endflg = false;
            // The search for the terminator runs before the state check and goes from the cursor
            // to the end of the buffer.
            for (int i = point; i < buff.Length; i++)
            {
                if (buff[i] == WLSTRAGE_STRING_ENDCODE)
                {
                    // Example: bytes 61 62 00 at the cursor give length 2 and the string "ab", and
                    // the cursor then moves forward 3.
                    length = (i - point);
                    endflg = true;
                    break;
                }
            }

            if (endflg)
            {
                size = length + 1;//endcodeの分
                if (false == checkBufferFlow(size)) return ret;
                // Outside STORE this returns null and leaves the state unchanged.
                if (false == checkPopParam()) return ret;

                byte[] bAry = new byte[length];
                Array.Copy(buff, point, bAry, 0, length);
                ret = System.Text.Encoding.UTF8.GetString(bAry);
                point += size;
            }
            else
            {
                // With no zero byte before the end, the method returns null and sets ERROR, which
                // blocks later pops.
                state = WLSTRAGE_STATE_ERROR;//アクセスエラー
            }

            return ret;
        }

        /// <summary>
        /// バイト配列を取得
        /// </summary>
        /// <param name="bAry">バイト配列</param>
        public bool popByteArray(byte[] bAry)
        {
            return popByteArray(bAry, bAry.Length);
        }

        /// <summary>
        /// バイト配列取得
        /// </summary>
        /// <param name="bAry">バイト配列</param>
        /// <param name="length">取得バイト数</param>
        public bool popByteArray(byte[] bAry, int length)
        {
            // Returns false and leaves bAry untouched after an overflow or outside STORE;
            // otherwise it copies length bytes into the start of bAry.
            bool ret = false;
            int size = length;
            if (false == checkBufferFlow(size)) return ret;
            if (false == checkPopParam()) return ret;

            for (int i = 0; i < length; i++)
            {
                bAry[i] = buff[point + i];
            }
            point += size;
            ret = true;
            return ret;
        }

        public void testClearPoint()
        {
            // Rewinds the cursor without touching the state, so after a save (state STORE) the
            // pushed values and the checksum can be popped from the start.
            point = 0;
        }
    }
}
