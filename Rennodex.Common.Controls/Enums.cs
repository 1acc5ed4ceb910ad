namespace Rennodex.Controls.Common
{
    /// <summary>Which DataGridRangeColumn parameter a column shows: mass, scan length, SIM width, mass range.</summary>
    public enum RangeColumnType
    {
        Mass,
        ScanLength,
        SimWidth,
        RangeMass
    }

    /// <summary>Groups of elements whose visibility follows one setting.</summary>
    public enum VisibilityType
    {
        None,
        ShowMore,
        MoreChemical,
        Admin,
        DirectInput
    }
}
