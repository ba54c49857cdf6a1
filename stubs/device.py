#!/usr/bin/env python3
"""Stand-in for the device on the far end of the serial line.

`python3 stubs/device.py PATH` opens a pseudo-terminal in raw mode, links its far end at PATH
and plays the device in the conversation that FlashUpdater holds with it: the boot side takes
the monitor image, the monitor side the main application. It checks each S-record it receives
(type, byte count, checksum), prints one line a stage and exits 0 once the application is
started.
"""
import os
import pty
import sys
import time
import tty

XON = b"\x11"
XOFF = b"\x13"
# Address bytes of each S-record type; S4 is reserved.
ADDRESS_LENGTHS = {0: 2, 1: 2, 2: 3, 3: 4, 5: 2, 6: 3, 7: 4, 8: 3, 9: 2}
TERMINATION_TYPES = (7, 8, 9)
DATA_TYPES = (1, 2, 3)


class Device:
	def __init__(self, port):
		self.port = port

	def send(self, data):
		os.write(self.port, data)

	def waitFor(self, command):
		"""Reads until the bytes received end with command, and returns them."""
		received = b""
		while not received.endswith(command):
			received += os.read(self.port, 1)
		return received

	def readRecord(self):
		return self.waitFor(b"\r")[:-1].decode("ascii", "replace")

	def receiveRecords(self, stage):
		"""Takes records up to a termination record and reports them."""
		records = dataBytes = bad = 0
		while True:
			recordType, length = checkRecord(self.readRecord())
			records += 1
			if length is None:
				bad += 1
			elif recordType in DATA_TYPES:
				dataBytes += length
			if recordType in TERMINATION_TYPES:
				break
			# Holds the sender back while the record is programmed.
			self.send(XOFF)
			time.sleep(0.02)
			self.send(XON)
		print("%s: %d records, %d data bytes, %d bad" % (stage, records, dataBytes, bad), flush=True)

	def run(self):
		self.waitFor(b"SYSTEM:DEBUG:JUMP\r")
		self.send(b"".join(b"Boot menu line %d\r\n" % line for line in range(1, 12)))
		self.waitFor(b"l\r")
		self.send(b"Load\r\nSend S-records\r\n")
		self.receiveRecords("monitor")
		self.send(b"Monitor installed!\r\n\n")
		self.waitFor(b"g")
		self.send(b"Monitor started, space to display menu\r\n")
		self.waitFor(b"l")
		self.send(b"Send S-records\r\n")
		self.receiveRecords("application")
		self.send(b"\r\n" * 3)
		self.waitFor(b" ")
		self.send(b"Press space to display menu\r\n")
		self.waitFor(b"g")


def checkRecord(line):
	"""Returns the record's type and its count of data bytes, or None for the count if the
	record is malformed."""
	if len(line) < 2 or line[0] != "S" or not line[1].isdigit() or int(line[1]) not in ADDRESS_LENGTHS:
		return None, None
	recordType = int(line[1])
	try:
		payload = bytes.fromhex(line[2:])
	except ValueError:
		return recordType, None
	addressLength = ADDRESS_LENGTHS[recordType]
	if len(payload) < addressLength + 2 or payload[0] != len(payload) - 1 or sum(payload) & 0xFF != 0xFF:
		return recordType, None
	return recordType, len(payload) - addressLength - 2


def main():
	path = sys.argv[1]
	port, farEnd = pty.openpty()
	tty.setraw(farEnd)
	os.symlink(os.ttyname(farEnd), path)
	try:
		Device(port).run()
	finally:
		os.unlink(path)


if __name__ == "__main__":
	main()
