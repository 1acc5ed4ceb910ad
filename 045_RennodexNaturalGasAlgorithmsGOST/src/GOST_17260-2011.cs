using System;
using System.Collections.Generic;
namespace Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7 {
	/// <summary>
	/// Представляет справочную таблицу.
	/// </summary>
	public class ReferenceTable : System.Collections.Generic.IEnumerable<ReferenceTableItem> {
		/// <summary>
		/// This field is public, so callers can change the list directly without going through Add
		/// or Remove.
		/// </summary>
		public List<ReferenceTableItem> impl;
		/// <summary>
		/// Конструктор справочной таблицы.
		/// </summary>
		public ReferenceTable() {
			impl = new List<ReferenceTableItem>();
		}
		/// <summary>
		/// Возвращает перечислитель таблицы.
		/// </summary>
		/// <returns>Перечислитель.</returns>
		public System.Collections.Generic.IEnumerator<ReferenceTableItem> GetEnumerator() {
			return impl.GetEnumerator();
		}
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}
		/// <summary>
		/// Добавить запись справочной таблицы.
		/// </summary>
		/// <param name="cref">Запись.</param>
		public void Add(ReferenceTableItem cref) {
			impl.Add(cref);
		}
		/// <summary>
		/// Удалить запись справочной таблицы.
		/// </summary>
		/// <param name="cref">Запись.</param>
		public void Remove(ReferenceTableItem cref) {
			impl.Remove(cref);
		}
		/// <summary>
		/// Ищет компоненту по имени.
		/// </summary>
		/// <param name="name">Имя компонента.</param>
		/// <returns>Компонент или null, если не найдено.</returns>
		public ReferenceTableItem Find(string name) {
			// Only the name is matched, ignoring case; aliases are not searched. The first match
			// wins, and a null name throws.
			return impl.Find(c => name.Equals(c.Name, StringComparison.OrdinalIgnoreCase));
		}
		/// <summary>
		/// Возвращает расширение файла для справочной таблицы по умолчанию.
		/// </summary>
		public static string FileExtension {
			get { return ReferenceTableIO.Extension; }
		}
		/// <summary>
		/// Загружает справочную таблицу из файла.
		/// </summary>
		/// <param name="path">Путь к файлу.</param>
		/// <param name="oldVersionDetected">Устанавливается в 'Истина', если таблица представлена устаревшей версией.</param>
		/// <returns>Прочитанная таблица.</returns>
		public static ReferenceTable Load(string path, out bool oldVersionDetected) {
			// The result stays null when a read of a newer format version fails.
			ReferenceTable res = null;
			oldVersionDetected = false;
			try {
				// Other exceptions from reading are not caught and reach the caller.
				res = ReferenceTableIO.Deserialize(path, true).ReferenceTable;
			} catch (OldVersionException ovx) {
				// For versions below 3 the file content is dropped and the table is built from a
				// null path, and the caller is told through the flag.
				if (ovx.Version < 3) {
					res = ReferenceTableIO.Deserialize(null, true).ReferenceTable;
					oldVersionDetected = true;
				}
			}
			return res;
		}
		/// <summary>
		/// Сохраняет справочную таблицу в файл.
		/// </summary>
		/// <param name="table">Таблица.</param>
		public static void Save(ReferenceTable table, string path) {
			// The table is written wrapped in a ReferenceKritTable whose second part is null.
			ReferenceTableIO.Serialize(new ReferenceKritTable(table, null), path);
		}
	}

	/// <summary>
	/// Представляет запись справочной таблицы.
	/// </summary>
	public class ReferenceTableItem {
		/// <summary>
		/// Конструктор записи.
		/// </summary>
		public ReferenceTableItem() {
			// Aliases starts empty and has no setter, so it is never null and callers fill the
			// same list.
			Aliases = new List<string>();
		}
		/// <summary>
		/// Имя компонента.
		/// </summary>
		public string Name { get; set; }
		/// <summary>
		/// Альтернативные имени для компонента.
		/// </summary>
		public List<string> Aliases { get; private set; }
		/// <summary>
		/// Мольная масса.
		/// </summary>
		public double MolarMass { get; set; }
		/// <summary>
		/// Фактор сжимаемости при 0 C.
		/// </summary>
		public double CompressFactor00 { get; set; }
		/// <summary>
		/// Фактор сжимаемости при 15 C.
		/// </summary>
		public double CompressFactor15 { get; set; }
		/// <summary>
		/// Фактор сжимаемости при 20 C.
		/// </summary>
		public double CompressFactor20 { get; set; }
		public double SummationFactor00 { get; set; }
		public double SummationFactor15 { get; set; }
		public double SummationFactor20 { get; set; }
		/// <summary>
		/// Высшая молярная теплота сгорания при 0 C.
		/// </summary>
		public double QMolarSuperior00 { get; set; }
		/// <summary>
		/// Высшая молярная теплота сгорания при 15 C.
		/// </summary>
		public double QMolarSuperior15 { get; set; }
		/// <summary>
		/// Высшая молярная теплота сгорания при 20 C.
		/// </summary>
		public double QMolarSuperior20 { get; set; }
		/// <summary>
		/// Высшая молярная теплота сгорания при 25 C.
		/// </summary>
		public double QMolarSuperior25 { get; set; }
		/// <summary>
		/// Низшая молярная теплота сгорания при 0 C.
		/// </summary>
		public double QMolarInferior00 { get; set; }
		/// <summary>
		/// Низшая молярная теплота сгорания при 15 C.
		/// </summary>
		public double QMolarInferior15 { get; set; }
		/// <summary>
		/// Низшая молярная теплота сгорания при 20 C.
		/// </summary>
		public double QMolarInferior20 { get; set; }
		/// <summary>
		/// Низшая молярная теплота сгорания при 25 C.
		/// </summary>
		public double QMolarInferior25 { get; set; }
		/// <summary>
		/// Критическая температура.
		/// </summary>
		public double CritTemperature { get; set; }
		/// <summary>
		/// Критическое давление.
		/// </summary>
		public double CritPressure { get; set; }
		/// <summary>
		/// Ацентрический фактор.
		/// </summary>
		public double AcentricFactor { get; set; }
	}
}
