/*
 * Checks, without a device, the parsing and checks the device jobs rely on: firmware names in
 * HWInfoModel, both framing modes of BufferMQ, reply parsing in GetCMDStatus, the CRC field from
 * GetCRC, and the package round trip in FilePackageHelper. The tests share no state, and only the
 * package test touches disk, in a unique temporary folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using PELRIFEN.SerialPort;
using PritaLia.Common;
using PritaLia.Engine;
using PritaLia.Model;
using PritaLia.SerialPortUtility;
using Xunit;

namespace PritaLia.Tests
{
    /// <summary>
    /// The rules the device jobs rest on, through the engine's own classes, with no device.
    /// </summary>
    public class EngineRulesTests
    {
        [Fact]
        public void HWInfoModel_ParsesFormatsAndValidates()
        {
            // "WIFI/LAN" yields hardware type "WIFI", "StaticIP" sets IsStaticIP, and the leading
            // "V" is dropped from the version.
            var wifi = new HWInfoModel("RD07_QUADELOR_WIFI/LAN_BW16_StaticIP_V2.0.2");
            Assert.Equal("RD07", wifi.DeviceType);
            Assert.Equal("QUADELOR", wifi.BrandName);
            Assert.Equal("WIFI", wifi.HardwareType);
            Assert.Equal("BW16", wifi.ModuleType);
            Assert.True(wifi.IsStaticIP);
            Assert.Equal("2.0.2", wifi.FirmwareVersion);

            var lte = new HWInfoModel("RD06_Standard_4G_Transparent_V3.25");
            Assert.Equal("4G", lte.HardwareType);
            // A name with no module part gives an empty ModuleType rather than null, and the part
            // after 4G becomes ProtocolType.
            Assert.Equal("", lte.ModuleType);
            Assert.Equal("Transparent", lte.ProtocolType);
            Assert.Equal("3.25", lte.FirmwareVersion);

            var device = new Device { DeviceType = DeviceType.RD07, HardwareType = HardwareType.WiFi, ModuleType = ModuleType.BW16, FirmwareVersion = "2.0.2" };
            var fromDevice = new HWInfoModel(device);
            // A Device has no brand, so the built name keeps an empty field between two
            // underscores.
            Assert.Equal("RD07__WIFI_BW16_V2.0.2", fromDevice.ToString());

            // Versions compare as numbers, not text: 2.0.10 is newer than 2.0.2 even though it
            // sorts lower as a string. A different hardware type fails, and so does the older
            // 2.0.1.
            Assert.True(HWInfoModel.IsFirmwareValid(fromDevice, new HWInfoModel("RD07_QUADELOR_WIFI_BW16_V2.0.10")));
            Assert.False(HWInfoModel.IsFirmwareValid(fromDevice, new HWInfoModel("RD07_QUADELOR_4G_V2.0.10")));
            Assert.False(HWInfoModel.IsFirmwareValid(fromDevice, new HWInfoModel("RD07_QUADELOR_WIFI_BW16_V2.0.1")));

            // Version does not matter for a configuration: V1.0 passes against a 2.0.2 device,
            // while a GSM hardware type fails.
            Assert.True(HWInfoModel.IsConfigValid(fromDevice, new HWInfoModel("RD07_QUADELOR_WIFI_BW16_V1.0")));
            Assert.False(HWInfoModel.IsConfigValid(fromDevice, new HWInfoModel("RD07_QUADELOR_GSM_V2.0.2")));
        }

        [Fact]
        public void BufferMQ_CommandLineFilter_JoinsAndSplitsLines()
        {
            // In string mode, text is held until a CRLF ends a line, so the first chunk alone
            // yields nothing.
            var mq = new BufferMQ<string>();
            mq.Enqueue("Type: RD0");
            Assert.Equal(0, mq.Count);
            // One chunk can finish a held line and carry another, and the trailing "Ver" stays
            // buffered.
            mq.Enqueue("6_GSM\r\n@SystemInfo,OK#\r\nVer");
            Assert.Equal(2, mq.Count);
            Assert.Equal("Type: RD06_GSM\r\n", mq.DeQueue());
            Assert.Equal("@SystemInfo,OK#\r\n", mq.DeQueue());
            // An empty queue dequeues as the empty string.
            Assert.Equal("", mq.DeQueue());
        }

        [Fact]
        public void BufferMQ_FixedHeaderFilter_DropsNoiseAndOversizedFrames()
        {
            // In byte mode a frame is '@', a two-byte big-endian payload length, then the payload,
            // and DeQueue gives the whole frame as uppercase hex.
            var mq = new BufferMQ<byte[]>();
            // Noise before the mark, then a frame of 2 payload bytes split over two chunks.
            mq.Enqueue(new byte[] { 0x11, 0x22, (byte)'@', 0x00 });
            Assert.Equal(0, mq.Count);
            // The 0x33 after the two payload bytes is not part of the frame.
            mq.Enqueue(new byte[] { 0x02, 0xAA, 0xBB, 0x33 });
            Assert.Equal(1, mq.Count);
            Assert.Equal("400002AABB", mq.DeQueue());

            // A mark that is the last byte of a chunk starts the next frame.
            mq.Enqueue(new byte[] { 0x11, (byte)'@' });
            mq.Enqueue(new byte[] { 0x00, 0x01, 0xDD });
            Assert.Equal("400001DD", mq.DeQueue());

            // A header announcing 0x0400 payload bytes is over MaxPackageLength (1024).
            mq.Enqueue(new byte[] { (byte)'@', 0x04, 0x00, 0x01, 0x02 });
            // The oversized header yields no frame, and its bytes 0x01 0x02 are dropped; scanning
            // resumes at the next '@'.
            mq.Enqueue(new byte[] { (byte)'@', 0x00, 0x01, 0xCC, 0x00 });
            Assert.Equal(1, mq.Count);
            Assert.Equal("400001CC", mq.DeQueue());
        }

        [Fact]
        public void GetCMDStatus_ReadsStatusAndPairs()
        {
            var helper = new SerialPortHelper("/dev/null", 9600);
            string[] status;
            Dictionary<string, string> pairs;

            // Lines of the form "Key: value" before the status line fill the pairs; a value such
            // as 12:30 that holds a colon is kept whole.
            Assert.True(helper.GetCMDStatus("SystemInfo", "Type: RD06_GSM\r\nVer: 3.25\r\nTime: 12:30\r\n@SystemInfo,OK#\r\n", out status, out pairs));
            Assert.Equal("RD06_GSM", pairs["Type"]);
            Assert.Equal("3.25", pairs["Ver"]);
            Assert.Equal("12:30", pairs["Time"]);

            // status holds the comma-separated fields of the status line, so the code between the
            // command name and OK is status[1].
            Assert.True(helper.GetCMDStatus("CMD", "TCP: 1\r\n@CMD,019,OK#\r\n", out status, out pairs));
            Assert.Equal("019", status[1]);
            Assert.Equal("1", pairs["TCP"]);

            // An ERROR status returns false with pairs null, and a status line for another command
            // also returns false.
            Assert.False(helper.GetCMDStatus("Password", "@Password,ERROR#\r\n", out status, out pairs));
            Assert.Null(pairs);
            Assert.False(helper.GetCMDStatus("CMD", "@SystemInfo,OK#\r\n", out status, out pairs));
        }

        [Fact]
        public void CRC_ChecksAFrameClosedWithGetCRC()
        {
            string hex = BytesUtil.ToHexString(Encoding.ASCII.GetBytes("@UPS,000000,,3,12,"));
            string crcField = CRC.GetCRC(hex);
            // The field is the ASCII text of four hex digits.
            string crcText = Encoding.ASCII.GetString(BytesUtil.FromHexString(crcField));
            Assert.Matches("^[0-9A-F]{4}$", crcText);

            byte[] frame = BytesUtil.FromHexString(hex);
            // The four digits decode to the two CRC bytes that Check compares against the frame,
            // and one flipped bit makes it fail.
            Assert.True(CRC.Check(frame, BytesUtil.FromHexString(crcText)));
            frame[6] ^= 0x01;
            Assert.False(CRC.Check(frame, BytesUtil.FromHexString(crcText)));
        }

        [Fact]
        public void FilePackageHelper_PackagesAndParses()
        {
            string dir = Path.Combine(Path.GetTempPath(), "pritalia-pkg-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                byte[] content = new byte[300];
                // i * 7 is cut to a byte, so values wrap: i = 299 gives 2093, stored as 45.
                for (int i = 0; i < content.Length; i++) content[i] = (byte)(i * 7);
                string path = Path.Combine(dir, "RD06__4G_V3.25.fw");
                Assert.True(FilePackageHelper.PackageFile(content, path, FileType.Firmware, "RD06__4G_V3.25", "3.25", null).Success);

                var parsed = FilePackageHelper.ParsePackageFile(path);
                Assert.True(parsed.Success);
                Assert.Equal(FileType.Firmware, parsed.Data.FileType);
                Assert.Equal("RD06__4G_V3.25", parsed.Data.HwInfo);
                Assert.Equal(content, parsed.Data.ContentBytes);

                string raw = Path.Combine(dir, "raw.bin");
                File.WriteAllBytes(raw, content);
                // Plain bytes without the package layout and a missing path both give Success
                // false instead of throwing.
                Assert.False(FilePackageHelper.ParsePackageFile(raw).Success);
                Assert.False(FilePackageHelper.ParsePackageFile(Path.Combine(dir, "missing.conf")).Success);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
