using System.IO;
using System.Text;
using Torteza.Utility;
using Xunit;

namespace Game.Tests
{
	public class SmallClassTests
	{
		[Fact]
		public void Crc32GivesTheZipValue()
		{
			Assert.Equal(0xCBF43926L, new CRC32().Update(Encoding.ASCII.GetBytes("123456789")).GetValue());
			CRC32 parts = new CRC32();
			parts.Initialize();
			byte[] data = Encoding.ASCII.GetBytes("xx123456789");
			parts.Update(data, 2, 4);
			parts.Update(data, 6, 5);
			Assert.Equal(0xCBF43926L, parts.GetValue());
		}

		[Fact]
		public void StorageReadsBackItsRecordAndRefusesAWrongTrailer()
		{
			string file = Path.Combine(Path.GetTempPath(), "storage-" + System.Guid.NewGuid().ToString("N"), "account.dat");
			Storage written = new Storage(512);
			written.init(file);
			written.pushString("id-1");
			written.pushString("pw-2");
			Assert.True(written.save());

			Storage read = new Storage(512);
			read.init(file);
			Assert.True(read.load());
			Assert.Equal("id-1", read.popString());
			Assert.Equal("pw-2", read.popString());

			byte[] bytes = File.ReadAllBytes(file);
			bytes[bytes.Length - 1] ^= 0x01;
			File.WriteAllBytes(file, bytes);
			Storage broken = new Storage(512);
			broken.init(file);
			Assert.False(broken.load());
			Assert.Equal(Storage.WLSTRAGE_STATE_ERROR_CRC, broken.getState());
			Directory.Delete(Path.GetDirectoryName(file), true);
		}
	}
}
