/*
 * Runs each device job through AppServer, with a StandIn configured by command-line-style
 * arguments inside a using block. The helpers Connect, Read and Close subscribe a collector from
 * Events<T> to the matching AppServer event before triggering it. They then take the next
 * collected value with Next, passing it a limit. Each test connects, acts, asserts on the results
 * or on what StandIn received, and closes the server. Values saved by one connection are checked
 * through a second, fresh connection.
 */
using System.Collections.Generic;
using PritaLia.Model;
using Xunit;

namespace PritaLia.Tests
{
    /// <summary>
    /// The device jobs, each through a new AppServer driven the way MainWindow drives it, against
    /// the device stand-in. The program sleeps between steps (30 s after a clear or a reset), so
    /// these tests are slow by design.
    /// </summary>
    public class DeviceJobsTests
    {
        /// <summary>
        /// The handler is attached before Start, so an OnConnected raised during Start is still
        /// collected. The caller owns the returned server and must pass it to Close.
        /// </summary>
        internal static AppServer Connect(out Device device)
        {
            var server = new AppServer();
            var connected = new Events<Device>();
            server.OnConnected += connected.Add;
            server.Start();
            device = connected.Next(30);
            return server;
        }

        internal static (ErrorCode, DeviceConfig) Read(AppServer server)
        {
            var read = new Events<(ErrorCode, DeviceConfig)>();
            // Each call adds another handler to the same server, but each call collects into its
            // own collector.
            server.OnGetDeviceConfig += (code, config) => read.Add((code, config));
            server.GetDeviceConfig();
            return read.Next(180);
        }

        internal static void Close(AppServer server)
        {
            var closed = new Events<bool>();
            // The handler is attached before Dispose, so an OnDisconnected raised while disposing
            // is collected.
            server.OnDisconnected += () => closed.Add(true);
            server.Dispose();
            closed.Next(15);
        }

        [Fact]
        public void Connect_ReportsTheDeviceOnItsPort()
        {
            // The type string "RD07_4G_Transparent" is expected to split into RD07, LTE and
            // Transparent, and to read back as "RD07(4G)".
            using (new StandIn("--type", "RD07_4G_Transparent", "--ver", "3.25", "--imei", "860000000000001"))
            {
                var server = Connect(out Device device);
                Assert.Equal("860000000000001", device.DeviceID);
                Assert.Equal(DeviceType.RD07, device.DeviceType);
                Assert.Equal(HardwareType.LTE, device.HardwareType);
                Assert.Equal(ProtocolType.Transparent, device.ProtocolType);
                Assert.Equal("3.25", device.FirmwareVersion);
                Assert.False(device.IsLocked);
                Assert.Equal("RD07(4G)", device.GetDeviceType());
                Assert.True(server.IsConnected);
                Assert.Equal(StandIn.Port, server.PortName);
                Close(server);
            }
        }

        [Fact]
        public void Connect_WithNoDevice_RaisesNoConnected()
        {
            // No StandIn is set up here. None(8) must find no connection, and Close still disposes
            // the server.
            var server = new AppServer();
            var connected = new Events<Device>();
            server.OnConnected += connected.Add;
            server.Start();
            Assert.True(connected.None(8));
            Assert.False(server.IsConnected);
            Close(server);
        }

        [Fact]
        public void Command_AfterAnUnansweredOne_GetsOnlyItsOwnReply()
        {
            using (new StandIn())
            {
                // Uses SerialPortHelper directly at 9600 baud, without AppServer.
                var helper = new PritaLia.SerialPortUtility.SerialPortHelper(StandIn.Port, 9600);
                Assert.True(helper.Start());
                // The device answers an unknown command with "@ERROR#", so the wait times out.
                Assert.Null(helper.ExecutCMD("Ver", "#Ver", true));
                // The exact match shows that the late "@ERROR#" from the first command is not
                // mixed into this command's reply.
                Assert.Equal("timeinterval: 60\r\n@CMD,018,OK#\r\n", helper.ExecutCMD("CMD", "#D5018", true));
                helper.Dispose();
            }
        }

        [Fact]
        public void VerifyPassword_OfALockedDevice()
        {
            // Both runs send "000000". Verification should succeed only when the device's stored
            // password is the same.
            foreach (var (password, expected) in new[] { ("000000", true), ("123456", false) })
            {
                using (new StandIn("--password-enabled", "--password", password))
                {
                    var server = Connect(out Device device);
                    Assert.True(device.IsLocked);
                    var verified = new Events<bool>();
                    server.OnVerifyPassword += verified.Add;
                    server.VerifyPassword("000000");
                    Assert.Equal(expected, verified.Next(60));
                    Close(server);
                }
            }
        }

        [Theory]
        [InlineData("RD06_GSM")]
        [InlineData("RD07_4G")]
        [InlineData("RD06_WIFI/LAN_RM04")]
        public void GetDeviceConfig_ReadsTheStoredSettings(string type)
        {
            using (new StandIn("--type", type))
            {
                var server = Connect(out Device device);
                var (code, config) = Read(server);
                Assert.Equal(ErrorCode.OK, code);
                Assert.Equal("127.0.0.1", config.IP);
                Assert.Equal(5000, config.Port);
                Assert.Equal(60, config.Interval);
                Assert.False(config.IsHttp);
                Assert.Null(config.TagList);
                // The branch follows the hardware type reported on connect: the WiFi type has
                // module settings, the others have modem settings.
                if (device.HardwareType == HardwareType.WiFi)
                {
                    Assert.Equal(ModuleType.RM04, config.ModuleType);
                    Assert.False(config.IsWiFi);
                    Assert.Equal("861234567890123", config.DeviceID_N);
                }
                else
                {
                    Assert.Equal("internet", config.APN);
                    Assert.Equal(9600, config.BandRate);
                    Assert.Equal("01", config.RS485_Address);
                    Assert.Equal(30, config.TagAliveTime);
                }
                Close(server);
            }
        }

        [Fact]
        public void GetDeviceConfig_OfADeviceInDebugging_IsRefused()
        {
            using (new StandIn("--debugging"))
            {
                var server = Connect(out _);
                Assert.Equal(ErrorCode.UserReplacementDevice, Read(server).Item1);
                Close(server);
            }
        }

        [Fact]
        public void SetDeviceConfig_QuickThenFull_IsReadBack()
        {
            using (new StandIn("--type", "RD06_4G"))
            {
                var server = Connect(out _);
                var config = Read(server).Item2;
                var saved = new Events<ErrorCode>();
                server.OnSetDeviceConfig += saved.Add;

                // The quick save and then the full save use the same object, so the read-back
                // below checks that the full save kept the quick values.
                config.APN = "apn.quick";
                config.APNType = 1;
                config.APNAuthType = 2;
                server.SetQuickDeviceConfig(config);
                Assert.Equal(ErrorCode.OK, saved.Next(120));

                config.Port = 6000;
                config.Interval = 30;
                config.TcpUdp = 1;
                // Stored as "07", as the read-back checks, so the address comes back as two
                // digits.
                config.RS485_Address = "7";
                config.IsHttp = true;
                config.TagList = new List<TAG>
                {
                    new TAG { ID = 1, Type = 1, Channel = "03", TagID = "12345678" },
                    new TAG { ID = 2, Type = 2, Channel = "04", TagID = "87654321" },
                };
                server.SetDeviceConfig(config);
                Assert.Equal(ErrorCode.OK, saved.Next(180));
                // Closing and reconnecting makes Read fetch the values from the device again.
                Close(server);

                // A fresh connection reads what the device stored.
                server = Connect(out _);
                var (code, read) = Read(server);
                Assert.Equal(ErrorCode.OK, code);
                Assert.Equal("apn.quick", read.APN);
                Assert.Equal(1, read.APNType);
                Assert.Equal(2, read.APNAuthType);
                Assert.Equal(6000, read.Port);
                Assert.Equal(30, read.Interval);
                Assert.Equal(1, read.TcpUdp);
                Assert.Equal("07", read.RS485_Address);
                Assert.True(read.IsHttp);
                Assert.Equal(2, read.TagList.Count);
                // Compares Type, Channel and TagID of the second tag in one tuple.
                Assert.Equal((2, "04", "87654321"), (read.TagList[1].Type, read.TagList[1].Channel, read.TagList[1].TagID));
                Close(server);
            }
        }

        [Fact]
        public void ClearFlash_IsSentAndAnswered()
        {
            using (var standIn = new StandIn())
            {
                var server = Connect(out _);
                var cleared = new Events<bool>();
                server.OnClearFlash += cleared.Add;
                server.ClearFlash();
                Assert.True(cleared.Next(120));
                // Checks the exact command text that StandIn received for the flash clear.
                Assert.True(standIn.Received("*000000,500#"));
                Close(server);
            }
        }

        [Fact]
        public void Reset_IsSentAndAnswered()
        {
            using (var standIn = new StandIn())
            {
                var server = Connect(out _);
                var reset = new Events<bool>();
                server.OnReset += reset.Add;
                server.Reset();
                Assert.True(reset.Next(120));
                // Checks the exact command text that StandIn received for the reset.
                Assert.True(standIn.Received("*000000,990,099#"));
                Close(server);
            }
        }

        [Fact]
        public void DebugMode_ShowsTheLogAndTakesCommands()
        {
            using (new StandIn())
            {
                var server = Connect(out _);
                var modes = new Events<(bool, DeviceMode)>();
                var log = new Events<string>();
                server.OnWorkingMode += (ok, mode) => modes.Add((ok, mode));
                server.OnRevCOMLog += log.Add;

                server.SetWorkingMode(DeviceMode.Debugging);
                Assert.Equal((true, DeviceMode.Debugging), modes.Next(30));
                server.CMD("#SystemInfo");
                string text = "";
                while (!text.Contains("@SystemInfo,OK#")) text += log.Next(10);
                Assert.Contains("Type: RD06_GSM", text);

                // The device is returned to configuration mode before Close.
                server.SetWorkingMode(DeviceMode.Configuration);
                Assert.Equal((true, DeviceMode.Configuration), modes.Next(30));
                Close(server);
            }
        }

        [Fact]
        public void Disconnect_LeavesConfigurationModeAndRaisesDisconnected()
        {
            using (var standIn = new StandIn())
            {
                var server = Connect(out _);
                Close(server);
                Assert.False(server.IsConnected);
                // Disposing the server should send the configuration-exit command to the device.
                Assert.True(standIn.Received("#Configuration,Exit"));
            }
        }
    }
}
