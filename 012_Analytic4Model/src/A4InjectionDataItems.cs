/*
 * Per-injection entries stored inside a data pack. Each A4InjectionDataItem keeps an integer id, a
 * reject flag, results and per-channel items. A4ChannelDataItem has no sample arrays; full
 * A4Channel records go in addChannels.
 */
namespace Analytic4.Model
{
    public class A4ChannelDataItems
    {
        public A4ChannelDataItem[] values { get; set; }
        public A4Extra extra { get; set; }
    }

    /// <summary>
    /// Repeats only a channel's id, edit flag, start time and extra. The flag and time are
    /// non-nullable here, whereas A4Channel and A4SamplesInfo hold them as bool? and double?.
    /// </summary>
    public class A4ChannelDataItem
    {
        public string id { get; set; }
        public bool is_peak_points_edited { get; set; }
        public double samples_info_start_time { get; set; }
        public A4ChannelExtra extra { get; set; }
    }

    public class A4InjectionDataItem
    {
        /// <summary>
        /// Non-nullable int here, while A4InjectionData.id is int?.
        /// </summary>
        public int id { get; set; }
        public bool is_reject { get; set; }
        public A4Passport passport { get; set; }
        public A4Peaks peaks { get; set; }
        public A4Components components { get; set; }
        public A4CalcComponents calc_components { get; set; }
        public A4ChannelDataItems channel_data_items { get; set; }
        public A4Channels addChannels { get; set; }
        public A4UserFormulaResults formulaResults { get; set; }
        public A4MSData msd_data { get; set; }
        public A4InjectionExtra extra { get; set; }
    }

    public class A4InjectionDataItems
    {
        public A4InjectionDataItem[] values { get; set; }

        public A4Extra extra { get; set; }
    }
}
