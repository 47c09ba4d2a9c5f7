/*
 * Computes CRC-32 incrementally over byte arrays using a 256-entry table built once.
 */
namespace Torteza.Utility
{
	/// <summary>
	/// CRC-32 (java.util.zip.CRC32と同じ値). アカウントファイルの末尾チェックとキャッシュのハッシュに使う.
	/// </summary>
	public class CRC32
	{
		private static readonly uint[] table = MakeTable();
		private uint crc;

		private static uint[] MakeTable()
		{
			uint[] t = new uint[256];
			for (uint n = 0; n < 256; n++)
			{
				uint c = n;
				for (int k = 0; k < 8; k++)
				{
					c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
				}
				t[n] = c;
			}
			return t;
		}

		/// <summary>
		/// 初期化
		/// </summary>
		public void Initialize()
		{
			crc = 0;
		}

		public CRC32 Update(byte[] data)
		{
			Update(data, 0, data.Length);
			return this;
		}

		public void Update(byte[] data, int offset, int length)
		{
			// crc is inverted on the way in and on the way out, so split Update calls equal one
			// call over the joined bytes; "123456789" gives 0xCBF43926.
			uint c = ~crc;
			for (int i = offset; i < offset + length; i++)
			{
				c = table[(c ^ data[i]) & 0xFF] ^ (c >> 8);
			}
			crc = ~c;
		}

		public long GetValue()
		{
			return crc;
		}
	}
}
