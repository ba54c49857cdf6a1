/*
 * Lists the serial port names the system reports, via SerialPort.GetPortNames.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace MelveRen {
	public static class ComPortLister {
		public static IEnumerable<String> GetPortNames() {
			return SerialPort.GetPortNames();
		}
	}
}
