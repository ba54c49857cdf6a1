/*
 * Drives a firmware update over a serial port. PerformUpdate opens one SGPipe, runs UpdateMonitor
 * and then UpdateApplication on it, and closes it in a finally block. Each step follows a scripted
 * dialogue: send a short command, then read until the expected reply bytes arrive. Both steps
 * stream S-record text through TransmitSRecFile, which sends it line by line via
 * ProcessSRecordLine and writes line counts and progress into the shared UpdateInfo that the
 * window binds to.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;

namespace MelveRen {
	class FlashUpdater {
		public FlashUpdater(UpdateInfo updateInfo) {
			this.updateInfo = updateInfo;
		}

		public SGPipe GetSerialPortConnection() {
			var pipe = new SGPipe(updateInfo.comPort);
			pipe.Open();
			return pipe;
		}

		/// <summary>
		/// When the file is missing it only shows an error box and returns normally. Otherwise both
		/// progress values restart at 0, and the port stays open five seconds after the last
		/// command. Exceptions from either step reach the caller after the port is closed.
		/// </summary>
		public void PerformUpdate() {
			var mainApplication = new FileInfo(updateInfo.updateFile);
			if(mainApplication.Exists) {
				updateInfo.bootLoaderProgressValue = 0;
				updateInfo.mainApplicationProgressValue = 0;
				var pipe = GetSerialPortConnection();
				try {
					UpdateMonitor(pipe);
					UpdateApplication(pipe, mainApplication);
					Thread.Sleep(TimeSpan.FromSeconds(5));
				}
				finally {
					pipe.Close();
				}
			}
			else {
				string msg = string.Format("{0} does not exist.  Cannot perform update", updateInfo.updateFile);
				MessageBox.Show(msg, "File error", MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		public void ReadChecksumReply(SGPipe pipe, byte[] buffer) {
			for(int i = 0; i != 7; ++i) {
				pipe.ReadUntil(ref buffer, 0, buffer.Length, 32);
			}
		}

		/// <summary>
		/// Steps: send 'g' and wait for the menu text, then send 'l' and wait for 'records'. It
		/// then streams the file and consumes three CR LF lines. Last it sends a space, waits for
		/// the menu again and sends a final 'g'. The waits match the expected bytes in order, not
		/// necessarily adjacent.
		/// </summary>
		public void UpdateApplication(SGPipe pipe,System.IO.FileInfo updateFile) {
			var receiveBuffer = new byte[2048];
			var newLine = new byte[] { 13, 10 };
			pipe.Write("g");
			pipe.ReadUntil(ref receiveBuffer, Encoding.ASCII.GetBytes("display menu\r\n"));
			pipe.Write("l");
			pipe.ReadUntil(ref receiveBuffer, Encoding.ASCII.GetBytes("records\r\n"));
			using(var fileStream = updateFile.OpenText()) {
				TransmitSRecFile(pipe, fileStream, FlashSector.Application);
			}
			for(int i = 0; i != 3; ++i) {
				pipe.ReadUntil(ref receiveBuffer, newLine);
			}

			pipe.Write(" ");
			pipe.ReadUntil(ref receiveBuffer, Encoding.ASCII.GetBytes("display menu\r\n"));
			pipe.Write("g");
		}

		/// <summary>
		/// Sends the jump command and discards eleven menu lines. It then sends 'l' with CR and
		/// consumes two CR LF lines. It streams the embedded monitor resource and finally waits for
		/// '!', CR, LF, LF in that order.
		/// </summary>
		public void UpdateMonitor(SGPipe pipe) {
			var receiveBuffer = new byte[bufferLength];
			var newLine = new byte[] { 13, 10 };
			var endInstallString = new byte[] { 33, 13, 10, 10 };
			JumpToBootLoader(pipe);
			ReadMenu(pipe);
			pipe.Write("l\r");
			for(int i = 0; i != 2; ++i) {
				pipe.ReadUntil(ref receiveBuffer, newLine);
			}
			using(var stream = new MemoryStream(MelveRen.Properties.Resources.M9XRMON)) {
				using(var srecFile = new StreamReader(stream)) {
					TransmitSRecFile(pipe, srecFile, FlashSector.Monitor);
				}
			}
			pipe.ReadUntil(ref receiveBuffer, endInstallString);
		}

		/// <summary>
		/// Makes two passes. The first counts lines for the sector's progress maximum. The
		/// underlying stream is then rewound, so the second pass sends each line and adds one to
		/// the progress value. The value ends equal to the maximum, even 0 of 0 for an empty file.
		/// Example: 120 lines give maximum 120 and values 1 to 120.
		/// </summary>
		void TransmitSRecFile(SGPipe pipe, System.IO.StreamReader reader, FlashSector sector) {
			var streamLines = reader.AsEnumerable();
			switch(sector) {
				case FlashSector.Monitor:
					updateInfo.bootLoaderProgressMaximum = streamLines.Count();
					break;
				case FlashSector.Application:
					updateInfo.mainApplicationProgressMaximum = streamLines.Count();
					break;
			}
			reader.BaseStream.Seek(0, SeekOrigin.Begin);
			foreach(var line in reader.AsEnumerable()) {
				ProcessSRecordLine(pipe, line);
				switch(sector) {
					case FlashSector.Monitor:
						updateInfo.bootLoaderProgressValue += 1;
						break;
					case FlashSector.Application:
						updateInfo.mainApplicationProgressValue += 1;
						break;
				}
			}
			switch(sector) {
				case FlashSector.Monitor:
					updateInfo.bootLoaderProgressValue = updateInfo.bootLoaderProgressMaximum;
					break;
				case FlashSector.Application:
					updateInfo.mainApplicationProgressValue = updateInfo.mainApplicationProgressMaximum;
					break;
			}
		}

		void ProcessTerminationRecord(SGPipe pipe, FlashSector sector) {
			bool transmittedCorrectly = false;
			bool bypass = false;
			int attempts = 0;
			while(!transmittedCorrectly && attempts < 5) {
				try {
					pipe.Write(srecExitCommand + "\r\r");
				}
				catch {
					bypass = true;
				}
				if(!bypass && TerminationTransmittedCorrectly(pipe, sector)) {
					transmittedCorrectly = true;
				}
				else {
					bypass = false;
					++attempts;
				}
			}
		}

		/// <summary>
		/// Makes up to five attempts and throws the fifth failure. Success means only that Write
		/// returned without throwing.
		/// </summary>
		void ProcessSRecordLine(SGPipe pipe, string line) {
			bool transmittedCorrectly = false;
			bool bypass = false;
			int attempts = 0;
			while(!transmittedCorrectly && attempts < 5) {
				try {
					pipe.Write(line + "\r");
				}
				catch {
					if(attempts == 4) {
						throw;
					}
					bypass = true;
				}
				if(!bypass) {
					transmittedCorrectly = true;
				}
				else {
					bypass = false;
					++attempts;
				}
			}
		}

		void JumpToBootLoader(SGPipe pipe) {
			pipe.Write("SYSTEM:DEBUG:JUMP\r");
		}

		void ReadMenu(SGPipe pipe) {
			for(int i = 0; i != 11; ++i) {
				pipe.ReadTillNewline();
			}
		}

		bool SrecordTranmittedCorrectly(SGPipe pipe) {
			try {
				var receivedByte = pipe.ReadByte();
				if(receivedByte == successCharacter) {
					return true;
				}
				return false;
			}
			catch {
				return false;
			}
		}

		bool TerminationTransmittedCorrectly(SGPipe pipe, FlashSector sector) {
			int checksumLines;
			byte[] buffer = new byte[bufferLength];
			switch(sector) {
				case FlashSector.Monitor:
					checksumLines = 3;
					break;
				case FlashSector.Application:
					checksumLines = 2;
					break;
				default:
					checksumLines = 3;
					break;
			}
			for(int i = 0; i != checksumLines; ++i) {
				pipe.ReadUntil(ref buffer, 0, buffer.Length, XON);
			}
			return true;
		}

		private UpdateInfo updateInfo {
			get;
			set;
		}
		const int bufferLength = 256;
		const byte successCharacter = 46;
		const byte XON = 17;
		const byte XOFF = 19;
		const string srecExitCommand = "S705000104886D";
	}
}
