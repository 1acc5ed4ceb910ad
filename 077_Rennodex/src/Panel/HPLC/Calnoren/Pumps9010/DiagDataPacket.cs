/*
 * Carries one diagnostic result, made of a code, a measured value and a pass flag, for packet code
 * 0x90106. One Serialize method both reads and writes through the wrapper's getter/setter pairs.
 * After a read it fires Updated so listeners can take the new values.
 */
using System;

using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.HPLC.Calnoren.Common;
using Rennodex.Panel.HPLC.Calnoren.Helpers;

namespace Rennodex.Panel.HPLC.Calnoren.Pumps9010
{
	public class DiagDataPacket : NotifyPropertyChanged, IPacket, IComposite, IBinarySerializable
	{
		void IBinarySerializable.Serialize(Wrapper wrapper)
		{
			// No Seek is used, so the order of these three calls fixes the order of the fields.
			wrapper.AsUInt32(() => Diagnosis, v => Diagnosis = v);
			wrapper.AsSingle(() => Value, v => Value = v);
			wrapper.AsByte(() => Pass, v => Pass = v);

			if (wrapper is ReaderWrapper)
			{
				RaiseUpdated();
			}
		}

		public event Action<IPacket> Updated;

		private void RaiseUpdated()
		{
			Updated?.Invoke(this);
		}

		private readonly String _id;
		/// <summary>
		/// Computed once, on first use, by measuring a default instance; all instances share it.
		/// </summary>
		private static readonly Lazy<Int64> MaxLength = new Lazy<Int64>(() => new DiagDataPacket().Length());
		private UInt32 _diagnosis;
		private Single _value;
		private Boolean _pass;

		UInt32 IPacket.Code => 0x90106;
		Int64 IPacket.MaxLength => MaxLength.Value;
		String IComposite.Id => _id;

		public UInt32 Diagnosis
		{
			get => _diagnosis;
			set => SetProperty(ref _diagnosis, value);
		}

		public Single Value
		{
			get => _value;
			set => SetProperty(ref _value, value);
		}

		public Boolean Pass
		{
			get => _pass;
			set => SetProperty(ref _pass, value);
		}

		public DiagDataPacket(String id="DiagDataPacket")
		{
			_id = id;
		}
	}
}
