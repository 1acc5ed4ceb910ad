/*
 * Holds a message text together with a date, as a plain data object.
 */
using System;

namespace Rennodex.Panel3.Controllers
{
	public class MessageStruct
	{
		public string Message { get; set; }
		public DateTime Date { get; set; }
	}
}
