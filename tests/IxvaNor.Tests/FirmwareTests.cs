/*
 * Tests Firmware against files built per test in a private temporary folder: a good header, a
 * missing file, a wrong magic, a truncated file, and a full update of the unit. writeFile lays out
 * the header that Firmware reads, so each test controls the version words and the creation time.
 * Dispose frees the unit, then deletes the folder with every file in it.
 */
using System;
using System.IO;
using IxvaNor.Communication;
using Xunit;

namespace IxvaNor.Tests
{
    [Collection("Unit")]
    public class FirmwareTests : IDisposable
    {
        /// <summary>
        /// "KCFW": the magic that the stand-in expects at the start of a firmware file.
        /// </summary>
        private const uint Magic = 0x5746434B;

        private UnitConnection m_unit = new UnitConnection();
        /// <summary>
        /// A GUID without hyphens gives each test instance its own folder, so no file written by
        /// one test reaches another.
        /// </summary>
        private string m_dir = Path.Combine(Path.GetTempPath(), "IxvaNorTests" + Guid.NewGuid().ToString("N"));

        public FirmwareTests()
        {
            Directory.CreateDirectory(m_dir);
        }

        public void Dispose()
        {
            m_unit.Dispose();
            // The recursive delete removes every file writeFile made along with the folder.
            Directory.Delete(m_dir, true);
        }

        /// <summary>
        /// Magic, the ARM, FPGA, NIOS and hardware versions, the six time fields from seconds to
        /// year, then the payload.
        /// </summary>
        private string writeFile(string _name, uint _magic, uint _arm, uint _fpga, uint _nios, uint _hw, int _payloadSize = 16)
        {
            string path = Path.Combine(m_dir, _name);
            using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
            {
                // BinaryWriter writes each uint little-endian in four bytes, so the five header
                // words take 20 bytes before the time fields.
                writer.Write(_magic);
                writer.Write(_arm);
                writer.Write(_fpga);
                writer.Write(_nios);
                writer.Write(_hw);
                // These are six two-byte fields. The read test expects sec 3, hour 9, month 4 and
                // year 2023 from this order.
                foreach (ushort field in new ushort[] { 3, 5, 9, 7, 4, 2023 })
                    writer.Write(field);
                // The payload is zeroed, 16 bytes by default, and its content is never checked.
                writer.Write(new byte[_payloadSize]);
            }
            return path;
        }

        [Fact]
        public void openReadsTheVersionAndCreationTime()
        {
            Firmware firmware = new Firmware();
            // Closing before anything is open, as ChangeFirmware does, is harmless.
            firmware.close();
            Assert.Equal(Firmware.OpenResult.Ok, firmware.open(writeFile("good.dvkf", Magic, 0x00020007, 0x01020304, 0x00040002, 0x00010000)));
            Assert.True(firmware.opened());
            // The text shows the ARM, FPGA, NIOS and hardware parts in header order, separated by
            // colons.
            Assert.Equal("02.07:01.02.304:04.02:01.00", firmware.Version.ToString());
            KeyCommCore.FirmwareTime time = firmware.CreationTime;
            Assert.Equal(2023, time.year);
            Assert.Equal(4, time.month);
            Assert.Equal(9, time.hour);
            // Minutes and day are not checked. The four fields that are checked show that the
            // order writeFile uses is the one CreationTime reads.
            Assert.Equal(3, time.sec);
            firmware.close();
            Assert.False(firmware.opened());
        }

        [Fact]
        public void badFilesGiveTheirOwnResult()
        {
            Firmware firmware = new Firmware();
            // One Firmware object is reused across every failed open, and none of them leaves it
            // opened, as the last assert shows.
            Assert.Equal(Firmware.OpenResult.CannotOpenFile, firmware.open(Path.Combine(m_dir, "missing.dvkf")));
            Assert.Equal(Firmware.OpenResult.WrongFileFormat, firmware.open(writeFile("magic.dvkf", 0x12345678, 0x00020007, 0, 0x00040002, 0)));
            File.WriteAllBytes(Path.Combine(m_dir, "short.dvkf"), new byte[] { 0x4B, 0x43 });
            // Two bytes fall short even of the four-byte magic, which gives CannotReadFile rather
            // than WrongFileFormat.
            Assert.Equal(Firmware.OpenResult.CannotReadFile, firmware.open(Path.Combine(m_dir, "short.dvkf")));
            Assert.False(firmware.opened());
        }

        [Fact]
        public void updateGivesTheUnitTheFilesVersion()
        {
            Device.Version before = m_unit.findUnit().deviceVersion;
            Firmware firmware = new Firmware();
            // The file raises the ARM and FPGA words by one over the unit's and keeps NIOS and
            // hardware. After the update, the unit's version must therefore equal the file's and
            // be higher in those two parts.
            Assert.Equal(Firmware.OpenResult.Ok, firmware.open(writeFile("update.dvkf", Magic, before.armVersion.get() + 1, before.fpgaVersion.get() + 1, before.niosVersion.get(), before.hardwareVersion.get())));

            Device dev = m_unit.open(true);
            Assert.Equal(Device.FirmwareUpdateResult.Success, dev.updateFirmware(firmware));
            // The device is closed before the firmware, and the new version is taken from a fresh
            // discovery, not from this device.
            dev.closeDevice(true);
            firmware.close();

            Device.Version after = m_unit.findUnit().deviceVersion;
            // Equal compares all four parts. The two checks below use Version's ordering on single
            // parts.
            Assert.Equal(firmware.Version, after);
            Assert.True(after.armVersion > before.armVersion);
            Assert.True(after.fpgaVersion > before.fpgaVersion);
        }
    }
}
