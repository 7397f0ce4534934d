// The deflater and inflater streams DeflateHelper uses for FTP MODE Z, written from its calls: Deflater deflates
// what is written into an output stream, flushing it per chunk; Inflater inflates what arrives in an input buffer, handing
// on to System.IO.Compression.DeflateStream. With the zlib flag they add and skip the zlib header and Adler-32
// trailer (RFC 1950) that MODE Z carries.
using System;
using System.IO;
using System.IO.Compression;

namespace PaymentGateway {
	/// <summary>Deflates what is written; each SyncFlush() flushes it all into the output, as a zlib sync flush does. The
	/// framework's DeflateStream cannot flush mid-stream (its Flush writes nothing until Close), so the flushed data
	/// goes out as deflate stored blocks, which every inflater reads.</summary>
	internal sealed class Deflater : DataStream {
		private readonly Stream output;
		private readonly MemoryStream pending = new MemoryStream();
		private bool zlib;
		private bool started;
		private int level = 6;
		private uint adlerA = 1, adlerB;

		public Deflater(Stream output) {
			this.output = output;
		}

		/// <summary>Writes the zlib header and trailer around the deflate data.</summary>
		public void SetZlib(bool value) { zlib = value; }
		/// <summary>Compression level 0 to 9, recorded in the zlib header as zlib does.</summary>
		public void SetLevel(int value) { level = value; }

		public override void Write(byte[] data, int offset, int length) {
			pending.Write(data, offset, length);
			for (int index = offset; index < offset + length; index++) {
				adlerA = (adlerA + data[index]) % 65521;
				adlerB = (adlerB + adlerA) % 65521;
			}
		}

		public override int ReadByte() { throw new IOException("The deflater is written, not read."); }

		/// <summary>Writes what was written so far into the output.</summary>
		public void SyncFlush() { Blocks(false); }

		private void Blocks(bool last) {
			if (!started && zlib) { output.WriteByte(0x78); output.WriteByte(level == 0 ? (byte)0x01 : level < 4 ? (byte)0x5E : level < 7 ? (byte)0x9C : (byte)0xDA); }
			started = true;
			byte[] data = pending.ToArray();
			pending.SetLength(0);
			int at = 0;
			do {
				int length = Math.Min(65535, data.Length - at);
				bool final = last && at + length == data.Length;
				output.WriteByte(final ? (byte)1 : (byte)0);
				output.Write(new byte[] { (byte)length, (byte)(length >> 8), (byte)~length, (byte)(~length >> 8) }, 0, 4);
				output.Write(data, at, length);
				at += length;
			} while (at < data.Length);
		}

		/// <summary>Ends the deflate data (and writes the zlib trailer).</summary>
		public override void Flush() {
			if (!started && pending.Length == 0 && !zlib) return;
			Blocks(true);
			if (zlib) {
				uint adler = (adlerB << 16) | adlerA;
				output.Write(new byte[] { (byte)(adler >> 24), (byte)(adler >> 16), (byte)(adler >> 8), (byte)adler }, 0, 4);
			}
		}
	}

	/// <summary>Inflates the compressed data that has arrived in its input so far; reads return 0 until more arrives.</summary>
	internal sealed class Inflater : DataStream {
		private readonly DataStream input;
		private readonly MemoryStream compressed = new MemoryStream();
		private byte[] inflated = new byte[0];
		private long delivered;
		private int position;
		private bool zlib;
		private bool partial = true;
		private int headerSkipped; // bytes of the zlib header skipped so far

		public Inflater(DataStream input) {
			this.input = input;
		}

		/// <summary>The input may end mid-stream (more arrives later) rather than at the end of the deflate data.</summary>
		public void SetPartial(bool value) { partial = value; }
		/// <summary>The input starts with a zlib header.</summary>
		public void SetZlib(bool value) { zlib = value; }

		public override void Write(byte[] data, int offset, int length) { throw new IOException("The inflater is read, not written."); }

		public override int ReadByte() {
			byte[] one = new byte[1];
			return Read(one, 0, 1) == 1 ? one[0] : -1;
		}

		public override int Read(byte[] data, int offset, int length) {
			if (position >= inflated.Length) Inflate();
			int count = Math.Min(length, inflated.Length - position);
			Array.Copy(inflated, position, data, offset, count);
			position += count;
			return count;
		}

		/// <summary>Takes the new input and inflates all of it from the start, keeping the output not yet read.</summary>
		private void Inflate() {
			byte[] chunk = new byte[4096];
			int read;
			bool added = false;
			while ((read = input.Read(chunk, 0, chunk.Length)) > 0) {
				int skip = 0;
				while (zlib && headerSkipped + skip < 2 && skip < read) skip++;
				headerSkipped += skip;
				compressed.Write(chunk, skip, read - skip);
				added = true;
			}
			if (!added) return;
			MemoryStream output = new MemoryStream();
			try {
				using (DeflateStream inflater = new DeflateStream(new MemoryStream(compressed.ToArray()), CompressionMode.Decompress)) {
					byte[] buffer = new byte[8192];
					int count;
					while ((count = inflater.Read(buffer, 0, buffer.Length)) > 0) output.Write(buffer, 0, count);
				}
			}
			catch (InvalidDataException) {
				if (!partial) throw;
			}
			byte[] all = output.ToArray();
			int fresh = (int)Math.Max(0, all.Length - delivered);
			inflated = new byte[fresh];
			Array.Copy(all, all.Length - fresh, inflated, 0, fresh);
			delivered += fresh;
			position = 0;
		}

		public override void Flush() {
			compressed.SetLength(0);
			inflated = new byte[0];
			position = 0;
		}
	}
}
