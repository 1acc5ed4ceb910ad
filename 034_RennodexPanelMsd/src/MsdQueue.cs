/*
 * Defines a named queue of named items, whose item list is created with the queue and cannot be
 * replaced.
 */
using System.Collections.Generic;

namespace Rennodex.Panel.MSD
{
	public class MsdQueueItem
	{
		public string Name { get; set; }
	}

	public class MsdQueue
	{
		public string Name { get; set; }
		public List<MsdQueueItem> Items { get; } = new List<MsdQueueItem>();
	}
}
