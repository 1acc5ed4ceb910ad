namespace TestSettings.UserControls
{
    /// <summary>
    /// Which value TextBoxWithDefaultValue edits: Value (int) or ValueDouble.
    /// </summary>
    public enum TextBoxValue
    {
        vInt,
        vDouble
    }
}
