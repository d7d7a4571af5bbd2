using System;
using System.IO;
using System.Threading;
using PritaLia.Common;
using PritaLia.Model;
using Xunit;

namespace PritaLia.Tests
{
    /// <summary>
    /// The configuration-file and firmware jobs through AppServer, driven the way MainWindow
    /// drives them, against the device stand-in.
    /// </summary>
    public class FileJobsTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "pritalia-files-" + Guid.NewGuid().ToString("N"));

        public FileJobsTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        /// <summary>Bytes that hold the frame marks too: '@', ',', '#', CR and LF.</summary>
        private static byte[] Content(int length)
        {
            var bytes = new byte[length];
            // Seeding with the length makes the bytes repeat across runs. The first five bytes are
            // the frame marks, so a transfer that took payload bytes for marks would corrupt the
            // copy.
            new Random(length).NextBytes(bytes);
            bytes[0] = (byte)'@'; bytes[1] = (byte)','; bytes[2] = (byte)'#'; bytes[3] = (byte)'\r'; bytes[4] = (byte)'\n';
            return bytes;
        }

        private (int, byte[]) ReadFile(AppServer server)
        {
            var read = new Events<(int, byte[])>();
            // The handler is attached before SetReadConfigureBinaryFile so the status 1 it raises
            // is not missed. The read then has up to 120 s to finish.
            server.OnReadConfigureBinaryFile += (status, bytes) => read.Add((status, bytes));
            server.SetReadConfigureBinaryFile();
            Assert.Equal(1, read.Next(10).Item1);
            server.ReadConfigureBinaryFile();
            return read.Next(120);
        }

        [Fact]
        public void ReadConfigureBinaryFile_GivesTheDevicesFile()
        {
            string conf = Path.Combine(_dir, "device.conf");
            byte[] content = Content(700);
            File.WriteAllBytes(conf, content);
            using (new StandIn("--conf", conf))
            {
                var server = DeviceJobsTests.Connect(out _);
                var (status, bytes) = ReadFile(server);
                Assert.Equal(2, status);
                Assert.Equal(content, bytes);

                // The program reopens configuration mode after the transfer.
                Thread.Sleep(5000);
                Assert.Equal(ErrorCode.OK, DeviceJobsTests.Read(server).Item1);
                DeviceJobsTests.Close(server);
            }
        }

        [Fact]
        public void ReadConfigureBinaryFile_WithABadChecksum_Fails()
        {
            string conf = Path.Combine(_dir, "device.conf");
            File.WriteAllBytes(conf, Content(100));
            using (var standIn = new StandIn("--conf", conf, "--spoil-dae"))
            {
                var server = DeviceJobsTests.Connect(out _);
                var (status, bytes) = ReadFile(server);
                Assert.Equal(0, status);
                Assert.Null(bytes);
                // MainWindow disconnects on a failed read, and the port is then not reopened.
                DeviceJobsTests.Close(server);
                Thread.Sleep(5000);
                Assert.Equal(1, standIn.Count("#Debug,Exit"));
            }
        }

        [Fact]
        public void WriteConfigureBinaryFile_StoresThePackagedFile()
        {
            string stored = Path.Combine(_dir, "stored.conf");
            using (new StandIn("--conf-out", stored))
            {
                var server = DeviceJobsTests.Connect(out _);
                byte[] content = Content(600);
                string package = Path.Combine(_dir, "device.conf");
                var devHW = new HWInfoModel(server._Device);
                // The package carries the connected device's own name and firmware version, so the
                // IsConfigValid check below passes.
                Assert.True(FilePackageHelper.PackageFile(content, package, FileType.Conf, devHW.ToString(), server._Device.FirmwareVersion, null).Success);
                var parsed = FilePackageHelper.ParsePackageFile(package);
                Assert.True(parsed.Success && parsed.Data.FileType == FileType.Conf);
                Assert.True(HWInfoModel.IsConfigValid(devHW, new HWInfoModel(parsed.Data.HwInfo)));

                var written = new Events<int>();
                server.OnWriteConfigureBinaryFile += written.Add;
                server.SetWriteConfigureBinaryFile();
                Assert.Equal(1, written.Next(10));
                server.WriteConfigureBinaryFile(parsed.Data.ContentBytes);
                Assert.Equal(2, written.Next(120));
                Assert.Equal(content, File.ReadAllBytes(stored));
                // The program reopens configuration mode after the transfer.
                Thread.Sleep(5000);
                DeviceJobsTests.Close(server);
            }
        }

        [Fact]
        public void Dfu_UploadsTheFirmwareByYmodem()
        {
            using (new StandIn("--dfu-dir", _dir))
            {
                var server = DeviceJobsTests.Connect(out _);
                var dfu = new Events<int>();
                server.OnSetDfu += dfu.Add;
                server.SetDfu();
                Assert.Equal(1, dfu.Next(10));
                byte[] firmware = Content(2500);
                server.Dfu("RD06__GSM_V3.26.bin", firmware);
                Assert.Equal(2, dfu.Next(120));
                Assert.Equal(firmware, File.ReadAllBytes(Path.Combine(_dir, "RD06__GSM_V3.26.bin")));
                DeviceJobsTests.Close(server);
            }
        }
    }
}
