/*
 * Lazily yields a TextReader's lines, one ReadLine per step, stopping at null.
 */
using System.IO;
using System.Collections.Generic;
namespace MelveRen {
	public static class LinqToTextReader {
		public static IEnumerable<string> AsEnumerable (this TextReader reader)
		{
			string line;
			while ((line = reader.ReadLine ()) != null) {
				yield return line;
			}
		}
	}
}
