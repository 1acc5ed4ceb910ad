/*
 * Named numeric variable used by processing items, raising change notifications for its id, its
 * double value and its descriptions in three languages; the id defaults to "Value" and the value
 * to 0.
 */
using System.Text.Json.Serialization;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel.SvcOps.Model
{
	public class ProcessingVariable : NotifyPropertyChanged
	{
		private string _id = "Value";
		public string Id
		{
			get => _id;
			set => SetProperty(ref _id, value, nameof(Id));
		}

		private double _value;
		public double Value
		{
			get => _value;
			set => SetProperty(ref _value, value, nameof(Value));
		}

		public const string DescriptionRuPropertyName = "DescriptionRu";
		private string _descriptionRu;
		public string DescriptionRu
		{
			get => _descriptionRu;
			set => SetProperty(ref _descriptionRu, value, DescriptionRuPropertyName);
		}

		public const string DescriptionEnPropertyName = "DescriptionEn";
		private string _descriptionEn;
		public string DescriptionEn
		{
			get => _descriptionEn;
			set => SetProperty(ref _descriptionEn, value, DescriptionEnPropertyName);
		}

		public const string DescriptionZhPropertyName = "DescriptionZh";
		private string _descriptionZh;
		public string DescriptionZh
		{
			get => _descriptionZh;
			set => SetProperty(ref _descriptionZh, value, DescriptionZhPropertyName);
		}

		/// <summary>
		/// Write-only alias: assigning Description stores into DescriptionRu, reading it always
		/// gives null, and JsonIgnore keeps it out of System.Text.Json output.
		/// </summary>
		[JsonIgnore]
		public string Description
		{
			get => null;
			set => DescriptionRu = value;
		}
	}
}
