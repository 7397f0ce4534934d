// Byte stream base of the engine (ByteBufferStream and the compression streams derive from it), written from its
// callers: Write writes, ReadByte reads one byte (-1 at the end), Read reads into a buffer, Flush flushes, CloseStream closes.
using System;

namespace PaymentGateway {
	internal abstract class DataStream {
		/// <summary>Array copier shared by the streams: Copy(source, sourceOffset, target, targetOffset, count).</summary>
		protected internal static readonly ArrayCopy Arrays = new ArrayCopy();

		internal sealed class ArrayCopy {
			public void Copy(byte[] source, int sourceOffset, byte[] target, int targetOffset, int count) {
				Array.Copy(source, sourceOffset, target, targetOffset, count);
			}
		}

		private bool closed;

		public virtual void Write(byte[] data) { Write(data, 0, data.Length); }
		public abstract void Write(byte[] data, int offset, int length);
		public abstract int ReadByte();
		public virtual int Read(byte[] data) { return Read(data, 0, data.Length); }
		public virtual int Read(byte[] data, int offset, int length) {
			int count = 0;
			for (; count < length; count++) {
				int value = ReadByte();
				if (value == -1) break;
				data[offset + count] = (byte)value;
			}
			return count;
		}

		/// <summary>Flushes pending output; this base holds none, so it only checks the stream is still open.</summary>
		public virtual void Flush() {
			if (closed) throw new System.IO.IOException("The stream is closed.");
		}

		/// <summary>Closes the stream; reads and writes fail afterwards.</summary>
		public virtual void CloseStream() { if (!closed) Flush(); closed = true; }
		public bool IsClosed() { return closed; }

		/// <summary>Length of the whole stream, where it is known.</summary>
		public virtual long GetLength() { throw new System.IO.IOException("The stream's length is not known."); }

		/// <summary>Reads and drops bytes up to the given count; returns how many were skipped.</summary>
		public long SkipTo(long count) {
			long skipped = 0;
			while (skipped < count && ReadByte() != -1) skipped++;
			return skipped;
		}

		/// <summary>Reads and drops bytes up to the given count; returns how many were skipped.</summary>
		public int SkipTo(int count) {
			int skipped = 0;
			while (skipped < count && ReadByte() != -1) skipped++;
			return skipped;
		}
	}
}
