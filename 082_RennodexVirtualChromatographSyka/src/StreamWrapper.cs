/*
 * Declares a base for field-by-field transfer over a stream: each As* member takes both a getter
 * and a setter, so a subclass picks the direction, and MoveToAddress repositions the shared stream
 * through StreamHelper.
 */
using System;
using System.IO;

namespace Rennodex.VirtualChromatograph.Sykam.Helpers {
	public abstract class StreamWrapper {

		/// <summary>
		/// Set once by the constructor and shared with subclasses and MoveToAddress.
		/// </summary>
		protected Stream Stream;

		public abstract void AsString(Func<string> get, Action<string> set, int length);

		public abstract void AsUInt16<T>(Func<T> get, Action<T> set);

		public abstract void AsUInt32<T>(Func<T> get, Action<T> set);


		public abstract void AsFloat32<T>(Func<T> get, Action<T> set, float coeff);

		public abstract void AsFloat16<T>(Func<T> get, Action<T> set, float coeff);

		public abstract void AsBool<T>(Func<T> get, Action<T> set);

		public abstract void AsEnum<T>(Func<T> get, Action<T> set);

		public abstract void AsByte<T>(Func<T> get, Action<T> set);


		protected StreamWrapper(Stream stream) {
			Stream = stream;
		}

		public void MoveToAddress(ushort address, ushort offset = 0) {
			StreamHelper.SetAddress(Stream, address, offset);
		}
	}
}
