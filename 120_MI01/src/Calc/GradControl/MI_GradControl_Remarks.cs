/*
 * Bit flags for grading-control findings, combinable in one value.
 */
using System;

namespace MI_01.Calc.GradControl
{
    [Flags]
    public enum MI_GradControl_Remarks
    {
        None=0,
        RjAboveNorm = 1,
        SkoAboveNorm = 2,
        ConcentrationToLow = 4,
        ConcentrationOutOfRange = 8,

    }

}
