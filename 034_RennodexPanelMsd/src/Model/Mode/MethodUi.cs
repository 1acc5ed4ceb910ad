
/*
 * UI-side method models. MethodUi adds an array of segments to MethodPacket. MethodScanUi adds a
 * tune key, a scan type and a component name to MethodScan, each raising property changes.
 */
namespace Rennodex.Panel.MSD.Model.Mode
{
    public class MethodUi : MethodPacket
    {
        public MethodSegmentUi[] Segments { get; set; } = System.Array.Empty<MethodSegmentUi>() ;
    }

    public partial class IonizationType : IonizationTypePacket
    {
    }
    
    public class MethodScanUi : MethodScan
    {
        public static string TypePropertyName = "Type";

        private string _tuneKey = string.Empty;
        public string TuneKey
        {
            get => _tuneKey;
            // Null is stored as an empty string, so TuneKey is never null.
            set => SetProperty(ref _tuneKey, value ?? string.Empty, nameof(TuneKey));
        }

        private int _type;

        public int Type
        {
            get => _type;
            set => SetProperty(ref _type, value, TypePropertyName);
        }

        public const string ComponentNamePropertyName = "ComponentName";
        private string _componentName;
        public string ComponentName
        {
            get => _componentName;
            set => SetProperty(ref _componentName, value, ComponentNamePropertyName);
        }
    }
}
