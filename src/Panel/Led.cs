namespace CPLink.Panel
{
    /// <summary>
    /// The plus and minus lamps beside the display.
    /// </summary>
    internal enum Led
    {
        LedPlus,
        LedMinus
    }
}
