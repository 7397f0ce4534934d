// Byte stream base of the engine (ByteBufferStream and the compression streams derive from it), written from its
// callers: Z/h write, t reads one byte (-1 at the end), I/d read into a buffer, e flushes, f/CloseStream close.
using System;

namespace PaymentGateway {
	internal abstract class DataStream {
		/// <summary>Array copier shared by the streams: n(source, sourceOffset, target, targetOffset, count).</summary>
		protected internal static readonly ArrayCopy sn = new ArrayCopy();

		internal sealed class ArrayCopy {
			public void n(byte[] source, int sourceOffset, byte[] target, int targetOffset, int count) {
				Array.Copy(source, sourceOffset, target, targetOffset, count);
			}
		}

		private bool closed;

		public virtual void Z(byte[] data) { h(data, 0, data.Length); }
		public abstract void h(byte[] data, int offset, int length);
		public abstract int t();
		public virtual int I(byte[] data) { return d(data, 0, data.Length); }
		public virtual int d(byte[] data, int offset, int length) {
			int count = 0;
			for (; count < length; count++) {
				int value = t();
				if (value == -1) break;
				data[offset + count] = (byte)value;
			}
			return count;
		}

		/// <summary>Flushes pending output; this base holds none, so it only checks the stream is still open.</summary>
		public virtual void e() {
			if (closed) throw new System.IO.IOException("The stream is closed.");
		}

		/// <summary>Closes the stream; reads and writes fail afterwards.</summary>
		public virtual void f() { if (!closed) e(); closed = true; }
		public void CloseStream() { f(); }
		public bool IsClosed() { return closed; }

		/// <summary>Length of the whole stream, where it is known.</summary>
		public virtual long GetLength() { throw new System.IO.IOException("The stream's length is not known."); }

		/// <summary>Reads and drops bytes up to the given count; returns how many were skipped.</summary>
		public long SkipTo(long count) {
			long skipped = 0;
			while (skipped < count && t() != -1) skipped++;
			return skipped;
		}

		/// <summary>Reads and drops bytes up to the given count; returns how many were skipped.</summary>
		public int SkipTo(int count) {
			int skipped = 0;
			while (skipped < count && t() != -1) skipped++;
			return skipped;
		}
	}
}
