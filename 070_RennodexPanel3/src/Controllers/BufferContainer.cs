/*
 * Wraps an integer array so a controller can return it as one object.
 */
namespace Rennodex.Panel3.Controllers;

public class BufferContainer
{
	public int[] buf { get; set; }
}
