/*
 * Wraps a SerialPort fixed at 19200 baud, 8 data bits, no parity, one stop bit and 5-second
 * timeouts. It adds XON/XOFF pacing on writes and byte-sequence waits on reads.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Text;

namespace MelveRen {
	public class SGPipe {
		public SGPipe(string name) {
			pipe = new SerialPort(name, baudRate, parity, dataBits, stopBits) { WriteTimeout = defaultTimeout, ReadTimeout = defaultTimeout };
			this.name = name;
		}

		public void Open() {
			try {
				pipe.Open();
			}
			catch(UnauthorizedAccessException ex) {
				throw new Exception(string.Format("Insufficient priveledges to open up {0}", name), ex);
			}
			catch(IOException ex) {
				throw new Exception(string.Format("IO exception while openeing {0}", name), ex);
			}
			catch(InvalidOperationException ex) {
				throw new Exception(string.Format("The serial port, {0}, is already open", name), ex);
			}
			catch {
				throw new Exception(string.Format("Unknown Error while attempting to open serial port, {0}", name));
			}
		}

		public void Close() {
			pipe.Close();
		}

		/// <summary>
		/// Sends one ASCII byte at a time. Before each byte it drains pending input, and on XOFF
		/// (19) it blocks reading until XON (17), discarding other incoming bytes. A timeout in any
		/// of these reads or writes surfaces as 'Timed out while writing'.
		/// </summary>
		public void Write(string message) {
			var bytes = Encoding.ASCII.GetBytes(message);
			try {
				for(int i = 0; i != bytes.Length; ++i) {
					while(pipe.BytesToRead > 0) {
						var result = (byte)pipe.ReadByte();
						if(result == 19) {
							while((result = (byte)pipe.ReadByte()) != 17) {

							}
						}
					}
					pipe.Write(bytes, i, 1);
				}
			}
			catch(TimeoutException ex) {
				throw new Exception("Timed out while writing", ex);
			}
			catch {
				throw new Exception(string.Format("Unknown error while writing to {0}", name));
			}
		}

		public int Read(ref byte[] buffer, int offset, int count) {
			try {
				return pipe.Read(buffer, offset, count);
			}
			catch(TimeoutException ex) {
				throw new Exception("Timed out while reading", ex);
			}
			catch(Exception ex) {
				throw new Exception("Unknown error while attempting to read the serial port", ex);
			}
		}

		public byte ReadByte() {
			return (byte)pipe.ReadByte();
		}

		/// <summary>
		/// Stores bytes from offset until findMe is stored or the buffer fills, and returns the
		/// count. Example: offset 0, input 'ok' CR, findMe 13 stores three bytes and returns 3.
		/// </summary>
		public int ReadUntil(ref byte[] buffer, int offset, int bufferSize,byte findMe) {
			var start = offset;
			byte result;
			if(offset >= bufferSize) {
				return 0;
			}
			do {
				result = (byte)pipe.ReadByte();
				buffer[offset++] = result;
			} while(result != findMe && offset < bufferSize);
			return offset - start;
		}

		/// <summary>
		/// Waits for each byte of findMe in turn, appending after earlier reads, so 'ab' also
		/// matches 'xaxb'. Once the buffer is full, the remaining calls return 0 without waiting.
		/// </summary>
		public int ReadUntil(ref byte[] buffer, byte [] findMe) {
			int totalRead = 0;
			for(int i = 0; i != findMe.Length; ++i) {
				totalRead += ReadUntil(ref buffer, totalRead, buffer.Length, findMe[i]);
			}
			return totalRead;
		}

		public void ReadTillNewline() {
			pipe.NewLine = "\r\n";
			pipe.ReadLine();

		}

		SerialPort pipe { get; set; }
		string name { get; set; }

		const int baudRate = 19200;
		const Parity parity = Parity.None;
		const int dataBits = 8;
		const StopBits stopBits = StopBits.One;
		const int defaultTimeout = 5000;
		const int bufferLength = 256;
	}
}
