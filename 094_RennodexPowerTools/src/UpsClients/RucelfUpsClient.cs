/*
 * Polls a Rucelf UPS over a serial port with ModBus RTU and keeps Data up to date. Opening the
 * port starts a worker thread. Once a second it reads 96 discrete inputs and 78 input registers,
 * turns a few of them into mains state, charge, voltage and frequency, and marks the UPS absent
 * after three failed polls in a row. When a poll gets no bytes back at all, it tries, at most
 * every ten minutes, the other ModBus addresses and then a Megatec query at 2400 baud. Every
 * received byte is kept as hex text so log lines show the raw reply, and repeated states are
 * logged at most once a minute.
 */
using System;
using System.Text;
using System.Threading;
using Rennodex.ModBus.Master;
using Rennodex.Panel.Common.Communication;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Converter.Logger;

namespace Rennodex.PowerTools.UpsClients
{
	/// <summary>
	/// ИБП Rucelf.
	/// Протокол ModBus RTU, адрес по умолчанию = 1.
	/// </summary>
	public class RucelfUpsClient : IUpsClient
	{
		#region Public properties

		/// <summary>
		/// Created once and updated in place by the worker thread.
		/// </summary>
		public UpsClientData Data { get; private set; } = new UpsClientData();

		#endregion

		#region Private fields

		static readonly TimeSpan ExchangeLogInterval = TimeSpan.FromMinutes(1);
		/// <summary>
		/// Connecting sets the last probe time to MinValue, so the first silence after a connect is
		/// probed at once.
		/// </summary>
		static readonly TimeSpan SilenceProbeInterval = TimeSpan.FromMinutes(10);
		/// <summary>
		/// Milliseconds to wait for a Megatec reply, checked every 50 ms, so at most 20 checks.
		/// </summary>
		const int MegatecProbeTimeout = 1000;

		const byte DefaultAddress = 1;
		const byte MaxAddress = 8;
		/// <summary>
		/// A UPS at the tried address must return 0xAAAA as the first register read from here.
		/// </summary>
		const ushort IdentRegister = 0x8000;
		const ushort IdentMarker = 0xAAAA;

		readonly ClientCom _client;
		readonly ModBusMaster _modBusMaster;

		const ushort InputsCount = 96;
		const ushort RegistersCount = 78;

		/// <summary>
		/// A register index is doubled to locate its bytes, so register 55 is bytes 110 and 111 of
		/// the reply.
		/// </summary>
		const int MainInputFailInput = 82;
		const int MainInputVoltageRegister = 12;
		const int MainInputFrequencyRegister = 18;
		const int BatteryCapacityRegister = 55;

		const int ModBusBaudRate = 9600;
		const int MegatecBaudRate = 2400;

		/// <summary>
		/// Each connection sets a new value and Dispose sets null. A worker stops once the value
		/// differs from the one it started with, and volatile makes the change visible to it.
		/// </summary>
		volatile string _hash;

		const int MaxMissedResponses = 3;
		/// <summary>
		/// Failed polls in a row; reset on success and on each connection.
		/// </summary>
		int _missedResponses;

		/// <summary>
		/// Null forces the next state to be logged.
		/// </summary>
		string _lastExchangeState;
		DateTime _lastExchangeLog;
		DateTime _lastSilenceProbe;

		/// <summary>
		/// Written by the receive callback and read by the worker, so every access holds
		/// _receivedSync.
		/// </summary>
		readonly StringBuilder _received = new StringBuilder();
		readonly object _receivedSync = new object();

		const string NothingReceived = "-";

		#endregion

		#region Ctor

		/// <summary>
		/// The port opens here, and the Connected handler starts the worker.
		/// </summary>
		public RucelfUpsClient(string port)
		{
			_client = new ClientCom
			{
				Port = port,
				BaudRate = ModBusBaudRate,
				RtsEnable = false,
			};
			_client.DataReceived2 += ClientDataReceived;
			// В ModBus-адрес зашиваем 1: если в меню ИБП стоит другое значение, FindAddress найдёт его перебором и переключит
			_modBusMaster = new ModBusMaster(_client, DefaultAddress);

			_client.Connected += ClientConnected;
			_client.Disconnected += ClientDisconnected;
			_client.Open();
		}

		void ClientDisconnected(object sender, EventArgs e)
		{
			EventsLogger.Info(this, "Rucelf: порт " + _client.Port + " закрыт");
			SetUpsAbsent();
		}

		void ClientConnected(object sender, EventArgs e)
		{
			EventsLogger.Info(this, string.Format("Rucelf: порт {0} открыт, {1} 8N1, адрес {2}, {3}",
				_client.Port, ModBusBaudRate, _modBusMaster.TargetDeviceId, _client.DescribeLines()));
			// A fresh token stops any worker left from the previous connection.
			_hash = Guid.NewGuid().ToString();
			_missedResponses = 0;
			_lastExchangeState = null;
			_lastSilenceProbe = DateTime.MinValue;
			StartWorking();
		}

		#endregion

		#region Raw reception

		/// <summary>
		/// Копим в шестнадцатеричном виде все байты, пришедшие с ИБП — для диагностики.
		/// </summary>
		void ClientDataReceived(Client client, ArraySegment<byte> data)
		{
			// Each byte becomes two hex digits and a space, so bytes 1 and 4 give "01 04 ".
			lock (_receivedSync)
			{
				for (var i = data.Offset; i < data.Offset + data.Count; i++)
					_received.Append(data.Array[i].ToString("X2")).Append(' ');
			}
		}

		string TakeReceived()
		{
			lock (_receivedSync)
			{
				// "01 04 " comes back as "01 04", and an empty buffer returns "-". The buffer is
				// cleared in both cases.
				var result = _received.Length == 0 ? NothingReceived : _received.ToString(0, _received.Length - 1);
				_received.Clear();
				return result;
			}
		}

		bool IsReceived(byte value)
		{
			// Entries are three characters long and aligned, so the marker can only match a whole
			// byte, never parts of two neighbouring bytes.
			var marker = value.ToString("X2") + " ";
			lock (_receivedSync)
				return _received.ToString().Contains(marker);
		}

		#endregion

		#region Silence diagnostics

		/// <summary>
		/// ИБП не ответил по ModBus.
		/// Раз в <see cref="SilenceProbeInterval"/>:
		/// - ищем ИБП по ModBus на остальных адресах: адрес из меню ИБП может не совпадать с адресом в запросе;
		/// - если не нашли, пробуем Megatec-запрос "Q1" на 2400.
		/// </summary>
		void ProbeSilence()
		{
			var now = DateTime.Now;
			if (now - _lastSilenceProbe < SilenceProbeInterval)
				return;
			_lastSilenceProbe = now;

			// The Megatec probe runs only when no other address answers.
			if (FindAddress())
				return;
			ProbeMegatec();
		}

		/// <summary>
		/// Перебираем адреса 1..8, пока на один из них ИБП не ответит на идентификацию;
		/// при успехе опрос переключается на найденный адрес.
		/// </summary>
		bool FindAddress()
		{
			var initialAddress = _modBusMaster.TargetDeviceId;
			for (byte address = DefaultAddress; address <= MaxAddress; address++)
			{
				// The current address has just failed, so it is skipped.
				if (address == initialAddress)
					continue;
				_modBusMaster.TargetDeviceId = address;
				// Clearing the buffer before each request keeps only this address's reply for the
				// log.
				TakeReceived();
				byte[] ident;
				if (_modBusMaster.ReadInputRegisters(IdentRegister, 4, out ident) == ModBusFuncResult.Ok &&
					GetRegister(ident, 0) == IdentMarker)
				{
					EventsLogger.Info(this, string.Format(
						"Rucelf: на адрес {0} нет ответа, ИБП отвечает на адрес {1} (Id в меню ИБП), опрос переключён; RX: {2}",
						initialAddress, address, TakeReceived()));
					// Cleared so the first poll on the new address is logged at once.
					_lastExchangeState = null;
					return true;
				}
			}
			// No address answered, so polling goes back to the starting address.
			_modBusMaster.TargetDeviceId = initialAddress;
			EventsLogger.Info(this, string.Format("Rucelf: ни один адрес 1..{0} не ответил на идентификацию, остаётся адрес {1}",
				MaxAddress, initialAddress));
			return false;
		}

		void ProbeMegatec()
		{
			const string probe = "Q1";
			string ascii;
			try
			{
				// The finally block returns the port to 9600 even if writing or waiting throws.
				// The exception then reaches the catch in Work.
				_client.ChangeBaudRate(MegatecBaudRate);
				TakeReceived();
				_client.Write(Encoding.ASCII.GetBytes(probe + "\r"));
				// Waits until a carriage return byte arrives or about one second has passed.
				for (var wait = 0; wait < MegatecProbeTimeout && !IsReceived(0x0D); wait += 50)
					Thread.Sleep(50);
				ascii = TakeReceived();
			}
			finally
			{
				_client.ChangeBaudRate(ModBusBaudRate);
			}

			var state = string.Format("Rucelf: на ModBus нет ответа, проба Megatec на {0}: TX {1:X2} {2:X2} 0D ('{3}'); RX: {4}",
				MegatecBaudRate, (byte)probe[0], (byte)probe[1], probe, ascii);

			if (ascii != NothingReceived)
			{
				var sb = new StringBuilder();
				// Turns the hex text back into bytes and shows printable ASCII, with other bytes
				// as dots; "28 41 0D" gives "(A.".
				foreach (var hex in ascii.Split(' '))
				{
					var b = Convert.ToByte(hex, 16);
					sb.Append(b >= 0x20 && b < 0x7F ? (char)b : '.');
				}
				state += string.Format(" ('{0}')", sb);

				// Ответ Megatec начинается c '(' = 0x28
				if (ascii.StartsWith("28"))
					state += " — ответ похож на Megatec Q1, проверить тип ИБП Ippon на этом порту";
			}
			EventsLogger.Info(this, state);
		}

		#endregion

		#region Work thread

		void StartWorking()
		{
			PanelThreadHelper.StartThread(Work, "RucelfUpsClient");
		}

		void Work()
		{
			// The port and the token are captured once; the loop ends on reconnect, Dispose or
			// disconnect.
			var client = _client;
			// capture hash завершает поток, когда значение станет другим
			var hash = _hash;

			while (hash == _hash && client.IsConnected)
			{
				try
				{
					// From the third failure in a row, each further failure marks the UPS absent
					// again until a poll succeeds.
					if (ReadData())
						_missedResponses = 0;
					else if (++_missedResponses >= MaxMissedResponses)
						SetUpsAbsent();
				}
				catch (Exception ex)
				{
					// Exceptions are logged, and polling goes on after the usual pause.
					EventsLogger.Error(this, ex, "{C3F1900B-3DDD-421F-B857-0552E7D5FC37}");
				}
				Thread.Sleep(1000);
			}
		}

		bool ReadData()
		{
			// Drops bytes left from earlier traffic so the RX text belongs to this request.
			TakeReceived();

			bool[] inputs;
			var inputsResult = _modBusMaster.ReadInputStatus(0, InputsCount, out inputs);
			var inputsReceived = TakeReceived();
			if (inputsResult != ModBusFuncResult.Ok || inputs == null || inputs.Length < InputsCount)
			{
				LogExchange(string.Format("02: {0}, {1}", inputsResult, _client.DescribeLines()), inputsReceived, null);
				// Silence diagnostics run only when not a single byte came back, not when a reply
				// was malformed.
				if (inputsReceived == NothingReceived)
					ProbeSilence();
				return false;
			}

			byte[] registers;
			var registersResult = _modBusMaster.ReadInputRegisters(0, RegistersCount, out registers);
			var registersReceived = TakeReceived();
			// Each register is two bytes, so 78 registers need 156.
			if (registersResult != ModBusFuncResult.Ok || registers == null || registers.Length < RegistersCount * 2)
			{
				LogExchange(string.Format("02: Ok, 04: {0}, {1}", registersResult, _client.DescribeLines()), inputsReceived, registersReceived);
				return false;
			}

			// Input 82 is the abnormal-input flag, so AC is its inverse.
			Data.AC = !inputs[MainInputFailInput];
			// Capacity is divided by 1000 and capped at 1: 850 gives 0.85, and 1200 gives 1.
			Data.Percentage = Math.Min(GetRegister(registers, BatteryCapacityRegister) / 1000.0, 1);
			// Values are in tenths, so 2305 gives 230.5.
			Data.InputVoltage = GetRegister(registers, MainInputVoltageRegister) * 0.1;
			Data.InputFrequency = GetRegister(registers, MainInputFrequencyRegister) * 0.1;
			Data.UpsPresent = true;

			var measurements =
				string.Format("вх.82 Abnormal input={0} вх.83 Abnormal bypass={1} ", Bit(inputs, 82), Bit(inputs, 83)) +
				string.Format("вх.52 Battery disconnected={0} вх.59 Battery voltage low={1} вх.70 End of discharge={2}, ",
					Bit(inputs, 52), Bit(inputs, 59), Bit(inputs, 70)) +
				string.Format("рег.55={0} рег.70={1} рег.71={2} рег.72={3} -> ",
					GetRegister(registers, 55), GetRegister(registers, 70), GetRegister(registers, 71), GetRegister(registers, 72)) +
				string.Format("AC={0} заряд={1}%", Data.AC, Math.Round(Data.Percentage * 100, 1));

			// Register 51 is read as signed: 0xFFF6 gives -10, shown as -1.0 A.
			var state = string.Format("U={0:0.0} F={1:0.0} ", Data.InputVoltage, Data.InputFrequency) +
				string.Format("АКБ {0:0.0} В {1:0.0} А, осталось {2} мин",
					GetRegister(registers, 49) * 0.1, (short)GetRegister(registers, 51) * 0.1, GetRegister(registers, 54));
			// The argument roles are swapped here. The flag and register text is the state
			// compared for throttling, and the voltage and battery text is extra detail, so
			// changes only in those figures wait for the one-minute repeat.
			LogExchange("02: Ok, 04: Ok, " + measurements, inputsReceived, registersReceived, state);

			return true;
		}

		static int Bit(bool[] inputs, int index)
		{
			return inputs[index] ? 1 : 0;
		}

		/// <summary>
		/// Изменения пишем в лог сразу, одинаковое состояние — не чаще раза в минуту.
		/// </summary>
		void LogExchange(string state, string inputsReceived, string registersReceived, string measurements = null)
		{
			var now = DateTime.Now;
			if (state == _lastExchangeState && now - _lastExchangeLog < ExchangeLogInterval)
				return;
			_lastExchangeState = state;
			_lastExchangeLog = now;

			var sb = new StringBuilder("Rucelf: " + state);
			if (measurements != null)
				sb.Append(", ").Append(measurements);
			sb.Append("; TX 02: " + FormatRequest(ModBusFuncs.FuncReadInputStatus, InputsCount) +
				"; RX 02: " + inputsReceived);
			// Null when the input read already failed, so no register request is listed.
			if (registersReceived != null)
				sb.Append("; TX 04: " + FormatRequest(ModBusFuncs.FuncReadInputRegisters, RegistersCount) +
					"; RX 04: " + registersReceived);
			EventsLogger.Info(this, sb.ToString());
		}

		/// <summary>
		/// Кадры ModBus RTU формируются внутри ModBusMaster,
		/// поэтому пакеты запроса для лога восстанавливаем по параметрам.
		/// </summary>
		string FormatRequest(ModBusFuncs function, ushort count)
		{
			// Rebuilds the request as address, function code, start address 0, and the count as
			// high and low byte; a count of 96 gives 00 60.
			return string.Format("{0:X2} {1:X2} 00 00 {2:X2} {3:X2} +CRC",
				_modBusMaster.TargetDeviceId, (byte)function, count >> 8, count & 0xFF);
		}

		void SetUpsAbsent()
		{
			Data.UpsPresent = false;
			// AC stays true while the UPS is absent, so a missing UPS does not read as a mains
			// failure.
			Data.AC = true;
		}

		/// <summary>
		/// Register i spans bytes 2i and 2i+1, so bytes 03 52 give 850.
		/// </summary>
		static ushort GetRegister(byte[] registers, int index)
		{
			// В ModBus RTU регистры в кадре приходят со старшим байтом первым.
			return (ushort)(registers[index * 2] << 8 | registers[index * 2 + 1]);
		}

		#endregion

		#region IUpsClient

		public string Name => "Rucelf";

		public void Dispose()
		{
			// Clearing the token ends the worker loop at its next check.
			_hash = null;
			_client.Close();
			_client.DataReceived2 -= ClientDataReceived;
			_client.Connected -= ClientConnected;
			_client.Disconnected -= ClientDisconnected;
			_modBusMaster.Dispose();
		}

		public bool IsConnected => _client.IsConnected;
		public string Id => "RucelfUpsClient";

		#endregion
	}
}
