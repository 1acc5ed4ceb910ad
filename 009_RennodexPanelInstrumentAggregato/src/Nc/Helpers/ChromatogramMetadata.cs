/*
 * Per-chromatogram status flags, project, optional pack method id and pack identity, which
 * ChromatogramWrapper saves as Metadata.data.
 */
using Analytic4.DBClient;

namespace Rennodex.Panel.Instrument.Aggregator.Nc.Helpers
{
	public class ChromatogramMetadata
	{
		public string Project { get; set; }

		/// <summary>
		/// Были проблемы с отправкой на сервер
		/// </summary>
		public bool ServerTroublesHappens { get; set; }

		public bool Success { get; set; }

		public bool MsdTransferred { get; set; }
		
		public int? DataPackMethodId { get; set; }

		/// <summary>
		/// Pack defaults to a new PackMeta, so it is never null after construction.
		/// </summary>
		public PackMeta Pack { get; set; } = new PackMeta();
	}

	public class PackMeta
	{
		public string LocalId { get; set; }
		
		public int? Id { get; set; }

		public string Name { get; set; }
	}
}
