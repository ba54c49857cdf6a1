/*
 * Exercises FlashUpdater against a Python script that StartDevice launches on a port path inside a
 * fresh temp folder. Each test writes an update file, starts the script, and calls
 * GetSerialPortConnection, UpdateMonitor and UpdateApplication in that order on one pipe. It then
 * checks what the script printed and the progress values on UpdateInfo. The finally block kills
 * the script if it is still running and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace MelveRen.Tests {
	public class FlashUpdaterTests {
		/// <summary>
		/// Runs PerformUpdate's steps in its order against the device stand-in, which reports
		/// what it received. The monitor image is the placeholder: a header and a termination
		/// record.
		/// </summary>
		[Fact]
		public void UpdateSendsTheMonitorImageThenTheApplication() {
			// A Guid folder name gives each run its own port path and update file.
			var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			Directory.CreateDirectory(folder);
			var port = Path.Combine(folder, "device");
			var updateFile = Path.Combine(folder, "APP.ABS");
			// The script's expected report counts all five lines as application records, 28 data
			// bytes in total.
			File.WriteAllLines(updateFile, new[] {
				"S006000041505018",
				"S1131000000102030405060708090A0B0C0D0E0F64",
				"S20C001010101112131415161737",
				"S30900001018FFFFFFFFD2",
				"S9031000EC"
			});
			var device = StartDevice(port);
			try {
				var updateInfo = new UpdateInfo();
				var changed = new List<string>();
				// Records every raised property name, so the test checks that notifications fired
				// and not just the final values.
				updateInfo.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
				updateInfo.comPort = port;
				updateInfo.updateFile = updateFile;

				var flashUpdater = new FlashUpdater(updateInfo);
				var pipe = flashUpdater.GetSerialPortConnection();
				flashUpdater.UpdateMonitor(pipe);
				flashUpdater.UpdateApplication(pipe, new FileInfo(updateInfo.updateFile));
				pipe.Close();

				// Closing the pipe must let the script finish on its own within 10 seconds with
				// exit code 0.
				Assert.True(device.WaitForExit(10000));
				Assert.Equal(0, device.ExitCode);
				Assert.Equal("monitor: 2 records, 0 data bytes, 0 bad\napplication: 5 records, 28 data bytes, 0 bad\n", device.StandardOutput.ReadToEnd());
				// Monitor progress counts two records; application progress counts each of the
				// five lines in the update file.
				Assert.Equal(2, updateInfo.bootLoaderProgressMaximum);
				Assert.Equal(2, updateInfo.bootLoaderProgressValue);
				Assert.Equal(5, updateInfo.mainApplicationProgressMaximum);
				Assert.Equal(5, updateInfo.mainApplicationProgressValue);
				Assert.Contains("bootLoaderProgressValue", changed);
				Assert.Contains("mainApplicationProgressValue", changed);
			}
			finally {
				if(!device.HasExited) {
					device.Kill();
				}
				Directory.Delete(folder, true);
			}
		}

		/// <summary>
		/// The device goes away after the first application record, so every later write fails.
		/// </summary>
		[Fact]
		public void UpdateStopsWhenARecordCannotBeWritten() {
			var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			Directory.CreateDirectory(folder);
			var port = Path.Combine(folder, "device");
			var updateFile = Path.Combine(folder, "APP.ABS");
			File.WriteAllLines(updateFile, new[] { "S006000041505018", "S1051000000AE0", "S9031000EC" });
			var device = StartDevice(port);
			try {
				var updateInfo = new UpdateInfo();
				updateInfo.PropertyChanged += (s, e) => {
					// Runs when the first application record's progress is reported. Waiting for
					// exit ensures the script is gone before the handler returns, so the next
					// write has no reader.
					if(e.PropertyName == "mainApplicationProgressValue" && updateInfo.mainApplicationProgressValue == 1) {
						device.Kill();
						device.WaitForExit();
					}
				};
				updateInfo.comPort = port;
				var flashUpdater = new FlashUpdater(updateInfo);
				var pipe = flashUpdater.GetSerialPortConnection();
				flashUpdater.UpdateMonitor(pipe);
				// UpdateApplication surfaces the failure as a plain Exception naming the port, and
				// progress stays at 1.
				var ex = Assert.Throws<Exception>(() => flashUpdater.UpdateApplication(pipe, new FileInfo(updateFile)));
				Assert.Equal("Unknown error while writing to " + port, ex.Message);
				Assert.Equal(1, updateInfo.mainApplicationProgressValue);
			}
			finally {
				if(!device.HasExited) {
					device.Kill();
				}
				Directory.Delete(folder, true);
			}
		}

		internal static Process StartDevice(string port) {
			var root = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
			string script;
			// Walks up from the test output folder until it finds stubs/device.py.
			while(!File.Exists(script = Path.Combine(root.FullName, "stubs", "device.py"))) {
				root = root.Parent;
			}
			// Each path is quoted so that a space cannot split it. Standard output is redirected
			// so the first test can read the script's report.
			var device = Process.Start(new ProcessStartInfo("python3", string.Format("\"{0}\" \"{1}\"", script, port)) {
				UseShellExecute = false,
				RedirectStandardOutput = true
			});
			// Polls up to 100 times at 50 ms, about 5 seconds, for the script to create the port
			// path. It returns either way, so a slow start only shows up later as an open failure.
			for(int i = 0; i != 100 && !File.Exists(port); ++i) {
				Thread.Sleep(50);
			}
			return device;
		}
	}
}
