/*
 * Tests SGPipe on its own: Open on a path that does not exist, and ReadUntil against the script
 * that FlashUpdaterTests.StartDevice launches.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

namespace MelveRen.Tests {
	public class SGPipeTests {
		[Fact]
		public void OpenOnAMissingPortThrowsTheMessageTheWindowShows() {
			var name = Path.Combine(Path.GetTempPath(), "no-such-port-" + Guid.NewGuid());
			var pipe = new SGPipe(name);
			var ex = Assert.Throws<Exception>(() => pipe.Open());
			// Open rethrows as a plain Exception whose message names the path, with the
			// IOException kept as the inner exception.
			Assert.Equal("IO exception while openeing " + name, ex.Message);
			Assert.IsType<IOException>(ex.InnerException);
		}

		/// <summary>
		/// The first boot menu line overfills the buffer before its CR, so the LF is never sought.
		/// </summary>
		[Fact]
		public void ReadUntilStopsWhenTheBufferFillsBeforeTheLastDelimiter() {
			var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			Directory.CreateDirectory(folder);
			var port = Path.Combine(folder, "device");
			var device = FlashUpdaterTests.StartDevice(port);
			try {
				var pipe = new SGPipe(port);
				pipe.Open();
				// This CR-terminated command makes the script answer with its boot menu.
				pipe.Write("SYSTEM:DEBUG:JUMP\r");
				var buffer = new byte[8];
				// ReadUntil returns 8, the full buffer. The text is cut mid-line because no CR
				// (13) had arrived yet.
				Assert.Equal(8, pipe.ReadUntil(ref buffer, new byte[] { 13, 10 }));
				Assert.Equal("Boot men", Encoding.ASCII.GetString(buffer));
				pipe.Close();
			}
			finally {
				device.Kill();
				Directory.Delete(folder, true);
			}
		}
	}
}
