using System;
using System.IO;
using Xunit;

namespace MelveRen.Tests {
	public class SGPipeTests {
		[Fact]
		public void OpenOnAMissingPortThrowsTheMessageTheWindowShows() {
			var name = Path.Combine(Path.GetTempPath(), "no-such-port-" + Guid.NewGuid());
			var pipe = new SGPipe(name);
			var ex = Assert.Throws<Exception>(() => pipe.Open());
			Assert.Equal("IO exception while openeing " + name, ex.Message);
			Assert.IsType<IOException>(ex.InnerException);
		}
	}
}
