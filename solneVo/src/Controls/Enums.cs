namespace solneVo.Controls
{
    /// <summary>What a user may do with a list's items.</summary>
    public enum wControlAccess
    {
        ReadOnly,
        Change,
        FullControl,
        Normal
    }

    /// <summary>The soft input panel's mode for a text box.</summary>
    public enum InputMode
    {
        Default,
        Text
    }

    public enum DatePickerFormat
    {
        Short,
        Long
    }

    public enum OrientationEnum
    {
        Horizontal,
        Vertical,
        FromTop
    }

    public enum SliderShowValueEnum
    {
        Alway,
        OnlyFocused
    }
}
