/*
 * A minimal contract with a read-only string id, extended by the filter and process entries.
 */
namespace Analytic4.Model
{
  public interface IIdItem
  {
    string id { get;  }
  }
}
