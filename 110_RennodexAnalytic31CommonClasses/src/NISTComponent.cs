using System.ComponentModel;
using System.Runtime.Serialization;
using Rennodex.Analytic31.CommonClasses.Properties;

namespace Rennodex.Analytic31.CommonClasses
{
    /// <summary>
	/// Информация об NIST компоненте
	/// </summary>
	[DataContract]
	public class NISTComponent
	{
		/// <summary>
		/// Наименование компонента
		/// </summary>
		[DataMember]
		public NISTName Name { get; set; }

		/// <summary>
		/// Вероятность
		/// </summary>
		[DataMember]
		public double Probability { get; set; }

		/// <summary>
		/// Корреляция
		/// </summary>
		[DataMember]
		public int SimNum { get; set; }

		/// <summary>
		/// Обратная корреляция
		/// </summary>
		[DataMember]
		public int RevSimNum { get; set; }

		/// <summary>
		/// Имя библиотеки (BASE, UDRUG...)
		/// </summary>
		[DataMember]
		public string Library { get; set; }

		/// <summary>
		/// ID найденного компонента
		/// </summary>
		[DataMember]
		public int ID { get; set; }

		/// <summary>
		/// Ссылка на объект NIST из которого получен данный компонент. Нужно для кнопки "Просмотр характеристик компонента".
		/// </summary>
		[Browsable(false)]
		public object Tag { get; set; }
	}
}
