/*
 * Holds the latest PDA readings in three float buffers and exposes them to bindings. The Fill
 * methods pull values from a ReaderWrapper into a buffer, multiply each by 1000, and raise a
 * property change. The getters return an empty array whenever the lock callback reports true. The
 * two PDA buffers are locked during both fill and read, and readers get a clone, so a reader never
 * sees a half-filled block.
 */
using System;

using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.HPLC.Calnoren.Helpers;

namespace Rennodex.Panel.HPLC.Calnoren.PDA
{
	public class MeasuredData : NotifyPropertyChanged
	{
		private readonly Func<bool> _isLockedGetter;
		private readonly Single[] _sigPdaIntensity = new Single[DataBlockSize];
		private readonly Single[] _sigPdaAbsorbance = new Single[DataBlockSize];
		private readonly Single[] _sigMwAbsorbance = new Single[ChannelsCount];

		/// <summary>
		/// Each PDA fill walks exactly this many slots, whatever start and size are.
		/// </summary>
		public const UInt32 DataBlockSize = 200;
		public const UInt32 OneScanSize = 800;
		public const Int32 ChannelsCount = 8;

		/// <summary>
		/// Разделяемые данные
		/// </summary>
		/// <param name="isLockedGetter"></param>
		public MeasuredData(Func<Boolean> isLockedGetter)
		{
			_isLockedGetter = isLockedGetter;
		}

		/// <summary>
		/// Unlike the PDA getters, this one returns the buffer itself rather than a copy, and reads
		/// it without a lock.
		/// </summary>
		[MeasuredParameter(Alias = "MwAbsorbance")]
		//только для чтения, значения обновляются отдельным методом
		public Single[] MwAbsorbance => _isLockedGetter() ? Array.Empty<Single>() : _sigMwAbsorbance;

		public void FillMwAbsorbance(ReaderWrapper reader)
		{
			for (Int32 i = 0; i < ChannelsCount; ++i)
			{
				// A for loop has one variable for all passes, so a lambda run later would see its
				// last value; j is a fresh copy per pass.
				Int32 j = i; //обязательно
				reader.AsSingle(() => _sigMwAbsorbance[j], v => _sigMwAbsorbance[j] = v * 1000f);
			}

			RaisePropertyChanged(nameof(MwAbsorbance));
		}

		[MeasuredParameter(Alias = "PdaAbsorbance")]
		//только для чтения, значения обновляются отдельным методом
		public Single[] PdaAbsorbance
		{
			get
			{
				if (_isLockedGetter())
				{
					return Array.Empty<Single>();
				}

				Single[] res;
				lock (_sigPdaAbsorbance)
				{
					res = (Single[])_sigPdaAbsorbance.Clone();
				}

				return res;
			}
			// Assignments are ignored; the buffer changes only through FillPdaAbsorbance.
			set { }
		}

		public void FillPdaAbsorbance(ReaderWrapper reader, UInt32 start, UInt32 size)
		{
			lock (_sigPdaAbsorbance)
			{
				for (UInt32 i = 0; i < DataBlockSize; ++i)
				{
					// Slot i stands for element start + i of the whole sequence, but the value is
					// stored at index i. For example, start 700 and size 800 read slots 0 to 99
					// and zero slots 100 to 199.
					UInt32 j = start + i;

					if (size <= j)
					{
						_sigPdaAbsorbance[i] = 0f;
						continue;
					}

					//обязательно!
					UInt32 n = i;
					reader.AsSingle(() => _sigPdaAbsorbance[n], v => _sigPdaAbsorbance[n] = v * 1000f);
				}

				// Raised while the lock is held; a handler on this thread can still call the
				// getter because lock is reentrant.
				RaisePropertyChanged(nameof(PdaAbsorbance));
			}
		}

		[MeasuredParameter(Alias = "PdaIntensity")]
		//только для чтения, значения обновляются отдельным методом
		public Single[] PdaIntensity
		{
			get
			{
				if (_isLockedGetter())
				{
					return Array.Empty<Single>();
				}

				Single[] res;
				lock (_sigPdaIntensity)
				{
					res = (Single[])_sigPdaIntensity.Clone();
				}

				return res;
			}
			set { }
		}

		public void FillPdaIntensity(ReaderWrapper reader, UInt32 start, UInt32 size)
		{
			lock (_sigPdaIntensity)
			{
				for (UInt32 i = 0; i < DataBlockSize; ++i)
				{
					UInt32 j = start + i;

					if (size <= j)
					{
						_sigPdaIntensity[i] = 0f;
						continue;
					}

					// The lambdas here capture a per-pass copy of the loop variable.
					UInt32 n = i;
					reader.AsSingle(() => _sigPdaIntensity[n], v => _sigPdaIntensity[n] = v * 1000f);
				}

				RaisePropertyChanged(nameof(PdaIntensity));
			}
		}
	}
}
