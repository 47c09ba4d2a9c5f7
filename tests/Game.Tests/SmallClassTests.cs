/*
 * Calls small classes directly. CRC32 is checked against the standard CRC-32 check value, whole
 * and in parts. Storage is checked for writing, reading back, rejecting a damaged trailer,
 * refusing to overwrite, and refusing to save without room. ConnectPlatform.MakeAutoPassword is
 * checked for its random tail.
 */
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
			// The input "123456789" gives the standard CRC-32 check value 0xCBF43926. Update
			// returns the instance, which is what lets GetValue be chained.
			Assert.Equal(0xCBF43926L, new CRC32().Update(Encoding.ASCII.GetBytes("123456789")).GetValue());
			CRC32 parts = new CRC32();
			parts.Initialize();
			byte[] data = Encoding.ASCII.GetBytes("xx123456789");
			// The two ranges, 2..5 and 6..10, together cover "123456789" and skip the leading
			// "xx". Updating in parts must match the single update.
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
			// The first record is read back as a string. The second is read into a byte buffer,
			// and the call must report success.
			Assert.True(read.popByteArray(new byte[5]));

			byte[] bytes = File.ReadAllBytes(file);
			// Flipping one bit in the last byte corrupts the trailer, so load fails and the state
			// records a CRC error.
			bytes[bytes.Length - 1] ^= 0x01;
			File.WriteAllBytes(file, bytes);
			Storage broken = new Storage(512);
			broken.init(file);
			Assert.False(broken.load());
			Assert.Equal(Storage.WLSTRAGE_STATE_ERROR_CRC, broken.getState());

			// save refuses an existing file and leaves the record as it was, so saveoverwrite writes
			// it with one trailer: 10 bytes and 8.
			Storage again = new Storage(512);
			again.init(file);
			again.pushString("id-3");
			again.pushString("pw-4");
			Assert.False(again.save());
			Assert.True(again.saveoverwrite());
			Assert.Equal(18, new FileInfo(file).Length);

			// With no room left for the trailer, nothing is saved.
			string full = Path.Combine(Path.GetDirectoryName(file), "full.dat");
			Storage small = new Storage(12);
			small.init(full);
			small.pushString("id-1");
			small.pushString("pw-2");
			Assert.False(small.save());
			Assert.False(File.Exists(full));
			Directory.Delete(Path.GetDirectoryName(file), true);
		}

		[Fact]
		public void AnAutomaticPasswordCarries128RandomBits()
		{
			string first = RalviVo.ConnectPlatform.MakeAutoPassword(), second = RalviVo.ConnectPlatform.MakeAutoPassword();
			// The last 32 uppercase hex digits carry 128 bits. Two calls must differ in that part.
			Assert.Matches("[0-9A-F]{32}$", first);
			Assert.NotEqual(first.Substring(first.Length - 32), second.Substring(second.Length - 32));
		}
	}
}
