using System.Runtime.Serialization;

namespace Rennodex.Analytic31.CommonClasses
{
    /// <summary>
	/// Наименование компонента
	/// </summary>
	[DataContract]
	public class NISTName : BasePropertyChanged
	{
		private string _searchName;

		/// <summary>
		/// Текст для отображения
		/// </summary>
		[DataMember]
		public string Name { get; set; }

		/// <summary>
		/// Текст возвращаемый сервером
		/// </summary>
		[DataMember]
		public string SearchName
		{
			get
			{
				return _searchName;
			}
			set
			{
				_searchName = value;
				// Уведомляем о том, что изменилось значение SearchName
				OnPropertyChanged(@"SearchName");
			}
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
