/*
 * Checks that DfuData round-trips version and payload through a file. It also checks that a bad
 * header, a bad checksum and a missing file each give their own message, and that a payload of
 * partial blocks is refused. Crc32 results are pinned for the usual check input. Each test
 * instance works in its own temporary folder, which Dispose deletes.
 */
using System;
using System.IO;
using System.Text;
using DeviceWork;
using Obbelix.Firmware.Formats.Dfu;
using Obbelix.Helpers.Hash;
using Xunit;

namespace Tests
{
    public class DfuTests : IDisposable
    {
        readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        static DfuData Sample()
        {
            byte[] payload = new byte[32];
            for (int i = 0; i < payload.Length; i++)
                payload[i] = (byte)i;
            return new DfuData { Version = VersionInfo.Parse(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, 0), Payload = payload };
        }

        [Fact]
        public void SavedDataLoadsBack()
        {
            string file = Path.Combine(folder, "a.dfu");
            DfuData data = Sample();
            Assert.True(data.SaveToFile(file));

            DfuData loaded = new DfuData();
            // LoadFromFile returns null on success and an error message otherwise.
            Assert.Null(loaded.LoadFromFile(file));
            Assert.Equal(data.Version.ToBinary(), loaded.Version.ToBinary());
            Assert.Equal(data.Payload, loaded.Payload);

            // a file that another program only reads is still read
            using (new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
                Assert.Null(new DfuData().LoadFromFile(file));
        }

        [Fact]
        public void DamagedFileGivesItsMessage()
        {
            string file = Path.Combine(folder, "a.dfu");
            Sample().SaveToFile(file);
            byte[] good = File.ReadAllBytes(file);

            byte[] bytes = (byte[])good.Clone();
            // Changing the first byte breaks only the header. Flipping all bits of the last byte
            // keeps the header intact but breaks the checksum, so each failure is reached on its
            // own.
            bytes[0] = (byte)'X';
            File.WriteAllBytes(file, bytes);
            Assert.Equal("Не корректный заголовок!", new DfuData().LoadFromFile(file));

            bytes = (byte[])good.Clone();
            bytes[bytes.Length - 1] ^= 0xFF;
            File.WriteAllBytes(file, bytes);
            Assert.Equal("Не корректная контрольная сумма!", new DfuData().LoadFromFile(file));

            Assert.Equal("Не удалось открыть файл на чтение!", new DfuData().LoadFromFile(Path.Combine(folder, "none.dfu")));
        }

        [Fact]
        public void PayloadNotOfWholeBlocksIsRefused()
        {
            DfuData data = Sample();
            // The 32-byte sample saves but 15 bytes throw, so the block size divides 32 and not
            // 15.
            data.Payload = new byte[15];
            Assert.Throws<ArgumentOutOfRangeException>(() => data.SaveToFile(Path.Combine(folder, "a.dfu")));
        }

        [Fact]
        public void Crc32GivesKnownChecks()
        {
            // The ASCII digits 1 to 9 are the usual check input for CRCs. The second result is
            // masked to its low 16 bits before it is compared.
            byte[] check = Encoding.ASCII.GetBytes("123456789");
            Assert.Equal(0x340BC6D9u, Crc32.Pulsar(check, check.Length));
            Assert.Equal(0x31C3u, Crc32.CommonMSB(0, 0x1021, check, check.Length) & 0xFFFF);
        }
    }
}
