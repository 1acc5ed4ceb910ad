/*
 * A filter entry with an id, an on flag, detector info, settings and extra data.
 */
namespace Analytic4.Model
{
  public interface IA4FilterInfo : IIdItem
  {
    bool? is_on { get; set; }
    A4DetectorInfo detector_info { get; set; }
    object settings { get; }
    A4Extra extra { get; }
  }
}
