/*
 * Adds to MethodScan a settable list of integer scan indexes.
 */
using System.Collections.Generic;

namespace Rennodex.Panel.MSD.Model.Mode
{
    class MethodScanEx: MethodScan
    {
        public List<int> OriginalScanIndexes { get; set; }
    }
}
