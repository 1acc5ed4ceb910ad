namespace Rennodex.VirtualChromatograph.Rennodex.Helpers
{
	/// <summary>
	/// Описывает отображение hardware параметра в свойство софта
	/// </summary>
	interface IPropertyMap
	{

		/// <summary>
		/// Hardware параметра в свойство софта
		/// </summary>
		void ToSource();

		/// <summary>
		/// Свойство софта в hardware параметр
		/// </summary>
		void ToProperty();

		/// <summary>
		/// Name of the software property that this mapping reads from and writes to.
		/// </summary>
		string PropertyName { get; }
	}
}
