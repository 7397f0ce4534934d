// The deflater and inflater streams DeflateHelper (wp.cs) uses for FTP MODE Z, written from its calls: qf compresses
// what is written into an output stream, qv inflates what arrives in an input buffer. Both hand on to
// System.IO.Compression.DeflateStream; with the zlib flag they add and skip the zlib header and Adler-32 trailer
// (RFC 1950) that MODE Z carries.
using System;
using System.IO;
using System.IO.Compression;

namespace PaymentGateway {
	internal sealed class qf : DataStream {
		private readonly Stream output;
		private DeflateStream deflater;
		private bool zlib;
		private int level = 6;
		private uint adlerA = 1, adlerB;

		public qf(Stream output) {
			this.output = output;
		}

		/// <summary>Writes the zlib header and trailer around the deflate data.</summary>
		public void df(bool value) { zlib = value; }
		/// <summary>Compression level 0 (store) to 9 (smallest).</summary>
		public void dt(int value) { level = value; }

		private DeflateStream Start() {
			if (deflater != null) return deflater;
			if (zlib) { output.WriteByte(0x78); output.WriteByte(level == 0 ? (byte)0x01 : level < 4 ? (byte)0x5E : (byte)0x9C); }
			CompressionLevel mode = level == 0 ? CompressionLevel.NoCompression : level < 4 ? CompressionLevel.Fastest : CompressionLevel.Optimal;
			deflater = new DeflateStream(output, mode, true);
			return deflater;
		}

		public override void h(byte[] data, int offset, int length) {
			Start().Write(data, offset, length);
			for (int index = offset; index < offset + length; index++) {
				adlerA = (adlerA + data[index]) % 65521;
				adlerB = (adlerB + adlerA) % 65521;
			}
		}

		public override int t() { throw new IOException("The deflater is written, not read."); }

		/// <summary>Flushes what was written so far into the output (a sync flush).</summary>
		public void W() { Start().Flush(); }

		/// <summary>Ends the deflate data (and writes the zlib trailer).</summary>
		public override void e() {
			if (deflater == null) return;
			deflater.Close();
			deflater = null;
			if (zlib) {
				uint adler = (adlerB << 16) | adlerA;
				output.Write(new byte[] { (byte)(adler >> 24), (byte)(adler >> 16), (byte)(adler >> 8), (byte)adler }, 0, 4);
			}
		}
	}

	/// <summary>Inflates the compressed data that has arrived in its input so far; reads return 0 until more arrives.</summary>
	internal sealed class qv : DataStream {
		private readonly DataStream input;
		private readonly MemoryStream compressed = new MemoryStream();
		private byte[] inflated = new byte[0];
		private long delivered;
		private int position;
		private bool zlib;
		private bool partial = true;
		private bool headerSkipped;

		public qv(DataStream input) {
			this.input = input;
		}

		/// <summary>The input may end mid-stream (more arrives later) rather than at the end of the deflate data.</summary>
		public void dt(bool value) { partial = value; }
		/// <summary>The input starts with a zlib header.</summary>
		public void df(bool value) { zlib = value; }

		public override void h(byte[] data, int offset, int length) { throw new IOException("The inflater is read, not written."); }

		public override int t() {
			byte[] one = new byte[1];
			return d(one, 0, 1) == 1 ? one[0] : -1;
		}

		public override int d(byte[] data, int offset, int length) {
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
			while ((read = input.d(chunk, 0, chunk.Length)) > 0) {
				int skip = 0;
				while (zlib && !headerSkipped && compressed.Length + skip < 2 && skip < read) skip++;
				if (compressed.Length == 0 && skip == 2) headerSkipped = true;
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

		public override void e() {
			compressed.SetLength(0);
			inflated = new byte[0];
			position = 0;
		}
	}
}
