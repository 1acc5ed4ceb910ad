/*
 * A plain mutable record holding an optional pack id, a project id, an operation, an optional
 * injection id and two double values, time and total.
 */
using System;

namespace Rennodex.Panel.Instrument.Aggregator.Nc.Analysing
{
    public class PanelRec
    {
        public Int32? packId { get; set; }
        public string projId { get; set; }
        public PanelOperation operation { get; set; }
        public Int32? injId { get; set; }
        public double time { get; set; }
        public double total { get; set; }
    }
}
