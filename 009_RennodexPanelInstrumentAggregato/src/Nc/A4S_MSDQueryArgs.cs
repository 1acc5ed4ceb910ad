/*
 * Carries a project id, injection id, time windows and a connection id for one scan query.
 */
namespace Rennodex.Panel.Instrument.Aggregator.Nc
{
	public class A4S_MSDQueryArgs
	{
		public string projId { get; set; }

		public int injId { get; set; }

		public A4S_MSDTime[] times { get; set; }

		public string service_channel_connection_id { get; set; }
	}
}
