/*
 * Plain data holder for an MRM component: ids, name, retention time, window width, polarity, its
 * scans, and Cas and Formula strings.
 */
namespace Rennodex.Panel.MSD.Model.Mode
{
    public class MrmComponent
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public double RetentionTime { get; set; }
        public double WindowWidth { get; set; }
        public int Polarity { get; set; }
        public MrmComponentScan[] Scans { get; set; }
        public string Cas { get; set; }
        public string Formula { get; set; }
    }
}
