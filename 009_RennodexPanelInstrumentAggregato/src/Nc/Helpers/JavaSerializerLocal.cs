using System;
using System.Threading;
using Analytic4.DBClient;
using Rennodex.Converter.Logger;

namespace Rennodex.Panel.Instrument.Aggregator.Nc.Helpers
{
	// Предположим: падение файловой подсистемы - редкий феномен, не повторяющийся часто, поэтому обертываем операции exception-ом 
	internal class JavaSerializerLocal
	{
		// У нас на рабочей машине периодически падал прогон тестов в моменте сохранения хроматограммы
		// При этом не сохранялись данные, что сильно раздражало.
		// Решено было добавить неудачные попытки сохранения, что бы данные сохранялись всегда
		public static void SerializeToFile(object obj, string fileName, int attempts)
		{
			// Every call makes at least one attempt. A failure is logged and followed by a 200 ms
			// wait before the next attempt. When all attempts fail the last failure is thrown to
			// the caller.
			if (attempts < 1) attempts = 1;

			var i = 0;
			while (i++ <= attempts)
			{
				try
				{
					JavaSerializer.SerializeToFile(obj, fileName);
				}
				catch (Exception) when (i <= attempts)
				{
					EventsLogger.Warning("JavaSerializerLocal", new Exception($"Неудачная попытка #{i} записи файла {fileName}"));
					Thread.Sleep(200);
					continue;
				}

				break;
			}
		}
		
		public static T DeserializeFromFile<T>(string fileName, bool catchIoException = false)
		{
			try
			{
				return JavaSerializer.DeserializeFromFile<T>(fileName);
			}
			catch (Exception exc)
			{
				// When the flag is set, any failure, not only an I/O one, yields the type's
				// default value.
				if (catchIoException)
					return default;
				throw exc;
			}
		}
	}
}
