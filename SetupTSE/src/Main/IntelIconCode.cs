namespace SetupTSE.Main
{
    /// <summary>
    /// Glyphs of the Windows icon font (Segoe MDL2 Assets) that the views show, each member being
    /// the glyph's Unicode code point.
    /// </summary>
    public enum IntelIconCode
    {
        Warning = 0xE7BA,
        Error = 0xE783,
        Close = 0xE8BB,
        Completed = 0xE930
    }
}
