/*
 * Retention data; GetTypeForConstructor maps this interface to A4PeakRetention when a concrete
 * type is needed.
 */
namespace Analytic4.Model
{
    public interface IA4PeakRetention
    {
        PercentValue time { get; set; }

        PercentValue index { get; set; }
        
        double? begin_time { get;  set;  }
        double? end_time { get; set; }
    }
}
