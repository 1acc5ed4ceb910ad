using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.Communication;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.PowerTools.Model;
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;

namespace Rennodex.PowerTools.UpsClients
{
	/// <summary>
	/// ИБП "Ippon"
	/// </summary>
	public class IpponUpsClient : IDisposable, IUpsClient
	{
		private readonly ClientCom _client;
		private readonly ManualResetEvent _receiveEvent = new ManualResetEvent(false);
		private readonly FrameProcessor _frameProcessor;
		private volatile string _buffer;
		private volatile string _hash;
		private int _missedResponses;
		private const int MaxMissedResponses = 3;
		private const int ResponseTimeout = 5000;

		/// <summary>
		/// Параметры ИБП
		/// </summary>
		public UpsClientData Data { get; } = new UpsClientData();

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="port">Порт</param>
		public IpponUpsClient(string port)
		{
			_frameProcessor = new FrameProcessor();
			_frameProcessor.PacketReaded = PacketReaded;
			_client = new ClientCom();
			_client.Port = port;
			_client.BaudRate = 2400;
			_client.DataReceived2 += ClientDataReceived;
			_client.Connected += ClientConnected;
			_client.Disconnected += ClientDisconnected;
			_client.Open();
		}

		/// <summary>
		/// Максимальное напряжение заряда батареи
		/// </summary>
		protected virtual double MaxChargeVoltage => 2.48;

		/// <summary>
		/// Минимальное напряжение разряда батареи
		/// </summary>
		protected virtual double MinChargeVoltage => 1.68;

		private void ClientDisconnected(object sender, EventArgs e)
		{
			_frameProcessor.Reset();
			SetUpsAbsent();
		}

		private void ClientConnected(object sender, EventArgs e)
		{
			// A fresh hash makes any worker started by an earlier connection exit on its next loop
			// check.
			_hash = Guid.NewGuid().ToString();
			_missedResponses = 0;
			_frameProcessor.Reset();
			StartWorking();
		}

		private void PacketReaded(ArraySegment<byte> data)
		{
			// "(239.7 230.1 230.1 020 46.99 2.28 51.5 00000001\r"

			_buffer = Encoding.ASCII.GetString(data.Array, data.Offset, data.Count);
			_receiveEvent.Set();
		}

		private void SetUpsAbsent()
		{
			Data.UpsPresent = false;
			// While the UPS is absent, AC is shown as present so that a missing device is not
			// treated as a power loss.
			Data.AC = true;
		}

		private void ClientDataReceived(Client sender, ArraySegment<byte> data)
		{
			_frameProcessor.Read(data);
		}

		private void StartWorking()
		{
			PanelThreadHelper.StartThread(Work, nameof(IpponUpsClient), isBackground: true);
		}

		private void Work()
		{
			var client = _client;
			var hash = _hash;
			// The loop ends once a new connection or Dispose replaces the hash, so an older worker
			// thread stops instead of polling alongside a newer one.
			while (hash == _hash && client.IsConnected)
			{
				try
				{
					// The buffer and event are cleared before each request so a late reply to the
					// previous request is not parsed as the answer to this one.
					_buffer = null;
					_receiveEvent.Reset();
					client.Write(new ArraySegment<byte>(Encoding.ASCII.GetBytes("Q1\r")));

					if (_receiveEvent.WaitOne(ResponseTimeout) &&
						ParseQ1(_buffer))
					{
						_missedResponses = 0;
					}
					else
					{
						_missedResponses += 1;
						// The UPS is only reported absent after three consecutive failed or
						// unparsable replies, so a single lost frame does not change the state.
						if (_missedResponses >= MaxMissedResponses)
						{
							SetUpsAbsent();
						}
					}
				}
				catch (Exception ex)
				{
					EventsLogger.Error(this, ex);
				}
				// With a 5 s reply timeout plus this 1 s pause, absence is reported after roughly
				// 18 s of silence.
				Thread.Sleep(1000);
			}
		}

		/// <summary>
		/// Подключен или нет
		/// </summary>
		public bool IsConnected => _client?.IsConnected ?? false;

		/// <summary>
		/// Парсер ответа на запрос Q1
		/// </summary>
		/// <param name="response"></param>
		/// <returns></returns>
		private bool ParseQ1(string response)
		{
			/*	(2 байта "("
					4 байта входной ток, 2 – десятичные, 2 – дробные
				+ 1 пробел
				+ 6 байт входное напряжение, с указанием знака "–" или "+"
				+ 1 пробел
				+ 6 байт входное напряжение при сбое, с указанием знака "–" или "+", в случае если не был обнаружен сбой, или ИБП в линейном интерактивном режиме значения здесь равны нулю.
				+ 1 пробел
				+ 6 байт выходное напряжение, выходное переменное напряжение, с указанием знака "–" или "+"
				+ 1 пробел
				+ 3 байта нагрузки ИБП в процентах от 0 до 100% (+/- 5%)
				+ 1 пробел
				+ 5 байт выходная частота (+/- 0.01 Гц), в Гц
				+ 1 пробел
				+ 5 байт постоянное напряжение заряда батарей в режиме конверсии (или при работе в линейно-интерактивном режиме), в Вольтах, зависит от типа ИБП
				+ 1 пробел
				+ 4 байта температура внутри корпуса в градусах Цельсия
				+ 1 пробел
				+ 8 байт:
					"1-й бит:  	1		Идет самотестирование ИБП
					2-й бит: 	1		В режиме byPass
					3-й бит:	1		Переключатель UPS |  On
					4-й бит:	0		Звуковая сигнализация отключена
					5-й бит: 	0		Перезарядка батарей
					6-й бит: 	x		Сбой на входе (byPass)
					7-й бит: 	0		 
					8-й бит: 	0"
				+ 1 байт окончания строки CR ($0D)
			 */
			
			// перевод строки в числа и считывание состояния СИП

			#region read data
			if (string.IsNullOrEmpty(response))
			{
				return false;
			}

			// разделение строки по пробелам
			var items = response
				.Replace("(", "")
				.Replace("\r", "")
				.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

			// A reply needs seven numeric fields plus the status string; extra fields are ignored.
			if (items.Length < 8)
			{
				return false;
			}

			var values = new double[7];
			for (var i = 0; i < values.Length; i++)
			{
				if (!double.TryParse(items[i], NumberStyles.Float, CultureInfo.InvariantCulture, out values[i]))
				{
					return false;
				}
			}

			var s = items[7]; // строка, отображающая состояние контактов, где контакт разомкнут - "0", а замкнут - "1"
			// The status field must be exactly eight '0'/'1' characters, otherwise the whole reply
			// is rejected and the model is left untouched.
			if (s.Length != 8 || s.Any(c => c != '0' && c != '1'))
			{
				return false;
			}
			#endregion

			// запись в модель
			#region fill model		
			Data.InputVoltage = values[0];
			Data.InputFaultVoltage = values[1];
			Data.OutputVoltage = values[2];
			Data.Load = values[3];
			Data.InputFrequency = values[4];
			// Maps battery voltage linearly onto 0..1 and clamps it, so the value is a fraction,
			// not a percent. Example with the base range 1.68..2.48: 2.28 gives (2.28-1.68)/0.80 =
			// 0.75.
			Data.Percentage = Math.Max(Math.Min((values[5] - MinChargeVoltage) / (MaxChargeVoltage - MinChargeVoltage), 1), 0);
			Data.Temperature = values[6];
			// The eight status characters are read as a binary number, the first character being
			// the most significant bit; AC is reported present unless the ACDown flag is set.
			Data.AC = !((IpponUpsFlags)Convert.ToUInt32(s, 2)).HasFlag(IpponUpsFlags.ACDown);
			Data.UpsPresent = true;
			#endregion
			return true;
		}

		///<inheritdoc/>
		public void Dispose()
		{
			// Clearing the hash and setting the event wakes the worker from its wait and makes its
			// loop condition fail.
			_hash = null;
			_receiveEvent.Set();
			_client.Close();
			_client.DataReceived2 -= ClientDataReceived;
			_client.Connected -= ClientConnected;
			_client.Disconnected -= ClientDisconnected;
		}

		///<inheritdoc/>
		public virtual string Id => "Ippon";

		///<inheritdoc/>
		public virtual string Name => "Ippon"; 
	}
}
