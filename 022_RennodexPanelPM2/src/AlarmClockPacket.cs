/*
 * Describes one packet type that carries an activity value and nine ushort alarm times, three for
 * each of three alarm clocks, and maps them to and from a wrapper buffer. Serialize works in both
 * directions: each wrapper call gets a getter for writing and a setter for reading, so the order
 * of the calls is the packet layout. After a read, Updated is raised once so listeners see all the
 * new values together.
 */
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using System;

namespace Rennodex.Panel.PM2
{
	public class AlarmClockPacket : NotifyPropertyChanged, IPacket<byte>
    {
		/// <summary>
		/// Packet identifier, exposed only through the explicit IPacket&lt;byte&gt;.Id
		/// implementation, so it stays off the class's public surface.
		/// </summary>
		private const byte Id = 0x57;
		private AlarmClockActivity _activity;
		private ushort _alarmClock1Time1;
		private ushort _alarmClock1Time2;
		private ushort _alarmClock1Time3;
		private ushort _alarmClock2Time1;
		private ushort _alarmClock2Time2;
		private ushort _alarmClock2Time3;
		private ushort _alarmClock3Time1;
		private ushort _alarmClock3Time2;
		private ushort _alarmClock3Time3;

		public void Serialize(Wrapper wrapper)
        {
			// Activity comes first, then the nine times from clock 1 to clock 3. Reordering these
			// lines changes the layout for both reading and writing at once.
			wrapper.AsByte(() => Activity, activity => Activity = activity);
			wrapper.AsUInt16(() => AlarmClock1Time1, t => AlarmClock1Time1 = t);
			wrapper.AsUInt16(() => AlarmClock1Time2, t => AlarmClock1Time2 = t);
			wrapper.AsUInt16(() => AlarmClock1Time3, t => AlarmClock1Time3 = t);
			wrapper.AsUInt16(() => AlarmClock2Time1, t => AlarmClock2Time1 = t);
			wrapper.AsUInt16(() => AlarmClock2Time2, t => AlarmClock2Time2 = t);
			wrapper.AsUInt16(() => AlarmClock2Time3, t => AlarmClock2Time3 = t);
			wrapper.AsUInt16(() => AlarmClock3Time1, t => AlarmClock3Time1 = t);
			wrapper.AsUInt16(() => AlarmClock3Time2, t => AlarmClock3Time2 = t);
			wrapper.AsUInt16(() => AlarmClock3Time3, t => AlarmClock3Time3 = t);
			// Only reads raise Updated. A write does not notify, because the values came from this
			// object.
			if(wrapper is ReaderWrapper)
            {
				PacketHelper.RaiseUpdated(Updated, this);
			}
		}

		public event EventHandler? Updated;
		public AlarmClockActivity Activity { get => _activity; set => SetProperty(ref _activity, value); }
		public ushort AlarmClock1Time1 { get => _alarmClock1Time1; set => SetProperty(ref _alarmClock1Time1, value); }
		public ushort AlarmClock1Time2 { get => _alarmClock1Time2; set => SetProperty(ref _alarmClock1Time2, value); }
		public ushort AlarmClock1Time3 { get => _alarmClock1Time3; set => SetProperty(ref _alarmClock1Time3, value); }
		public ushort AlarmClock2Time1 { get => _alarmClock2Time1; set => SetProperty(ref _alarmClock2Time1, value); }
		public ushort AlarmClock2Time2 { get => _alarmClock2Time2; set => SetProperty(ref _alarmClock2Time2, value); }
		public ushort AlarmClock2Time3 { get => _alarmClock2Time3; set => SetProperty(ref _alarmClock2Time3, value); }
		public ushort AlarmClock3Time1 { get => _alarmClock3Time1; set => SetProperty(ref _alarmClock3Time1, value); }
		public ushort AlarmClock3Time2 { get => _alarmClock3Time2; set => SetProperty(ref _alarmClock3Time2, value); }
		public ushort AlarmClock3Time3 { get => _alarmClock3Time3; set => SetProperty(ref _alarmClock3Time3, value); }

		byte IPacket<byte>.Id => Id;
		byte IPacket<byte>.MaxLength => MaxLength;

		/// <summary>
		/// Computed once during type initialization by measuring a freshly constructed packet, so
		/// it follows the layout in Serialize and not any current field values.
		/// </summary>
		private static readonly byte MaxLength = new Lazy<byte>(() => new AlarmClockPacket().Length()).Value;
	}
}
