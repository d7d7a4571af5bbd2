using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PritaLia.Tests
{
    /// <summary>
    /// Starts stubs/rd_device.py, the device stand-in, at /dev/ttyUSB0 with the given options and
    /// stops it on Dispose. The tests run under stubs/with_ttyusb0.sh, where that port is the only
    /// one listed.
    /// </summary>
    internal sealed class StandIn : IDisposable
    {
        public const string Port = "/dev/ttyUSB0";

        public static readonly string Root = FindRoot();

        private readonly Process _process;
        private readonly List<string> _lines = new List<string>();
        private readonly ManualResetEventSlim _ready = new ManualResetEventSlim();

        public StandIn(params string[] options)
        {
            var info = new ProcessStartInfo("python3") { UseShellExecute = false, RedirectStandardOutput = true };
            info.ArgumentList.Add(Path.Combine(Root, "stubs", "rd_device.py"));
            info.ArgumentList.Add("--link");
            info.ArgumentList.Add(Port);
            foreach (var option in options) info.ArgumentList.Add(option);
            _process = new Process { StartInfo = info };
            _process.OutputDataReceived += (s, e) =>
            {
                if (e.Data == null) return;
                lock (_lines) _lines.Add(e.Data);
                if (e.Data.StartsWith("READY")) _ready.Set();
            };
            _process.Start();
            _process.BeginOutputReadLine();
            Assert.True(_ready.Wait(TimeSpan.FromSeconds(10)), "the stand-in did not start");
        }

        /// <summary>Whether the stand-in printed that it received this line.</summary>
        public bool Received(string line)
        {
            return Count(line) > 0;
        }

        /// <summary>How many times the stand-in printed that it received this line.</summary>
        public int Count(string line)
        {
            lock (_lines) return _lines.FindAll(l => l == "RX " + line).Count;
        }

        public void Dispose()
        {
            Process.Start("kill", "-TERM " + _process.Id).WaitForExit();
            if (!_process.WaitForExit(5000)) _process.Kill();
        }

        private static string FindRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "stubs", "rd_device.py"))) dir = dir.Parent;
            return dir.FullName;
        }
    }

    /// <summary>Collects the values an event raises, for a test to wait on.</summary>
    internal sealed class Events<T>
    {
        private readonly BlockingCollection<T> _items = new BlockingCollection<T>();

        public void Add(T item) => _items.Add(item);

        public T Next(int seconds)
        {
            Assert.True(_items.TryTake(out T item, TimeSpan.FromSeconds(seconds)), "no event within " + seconds + " s");
            return item;
        }

        public bool None(int seconds) => !_items.TryTake(out _, TimeSpan.FromSeconds(seconds));
    }
}
