using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;

namespace MelveRen {
	public static class ComPortLister {
		/// <summary>
		/// Returns the names present at the moment of the call. A port added later needs another
		/// call.
		/// </summary>
		public static IEnumerable<String> GetPortNames() {
			var ports = from port in SerialPort.GetPortNames() select port;
			return ports;
		}
	}
}
