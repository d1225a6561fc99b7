/*
 * Enumerations for cell and sheet formatting options: alignment codes that combine with border and
 * shading flags, font selectors and hidden/locked flags in the top two bits of a byte, font
 * styles, margin kinds and value types.
 */
namespace BelleRia.Tools.SmartExcel
{
    public enum CellAlignment
    {
        GeneralAlign = 0,
        LeftAlign = 1,
        CentreAlign = 2,
        RightAlign = 3,
        FillCell = 4,
        /// <summary>
        /// Border and shading values are single bits above the alignment range 0 to 4, so they can
        /// be ORed with an alignment: RightAlign | TopBorder gives 3 | 32 = 35.
        /// </summary>
        LeftBorder = 8,
        RightBorder = 16,
        TopBorder = 32,
        BottomBorder = 64,
        Shaded = 128
    }

    public enum CellFont
    {
        Font0 = 0x0,
        Font1 = 0x40,
        Font2 = 0x80,
        Font3 = 0xc0
    }

    public enum CellHiddenLocked
    {
        Hidden = 0x80,
        Locked = 0x40,
        Normal = 0x0
    }

    public enum FontFormatting
    {
        NoFormat = 0,
        Bold = 1,
        Italic = 2,
        Underline = 4,
        Strikeout = 8
    }

    public enum MarginTypes
    {
        BottomMargin = 0x29,
        LeftMargin = 0x26,
        RightMargin = 0x27,
        TopMargin = 40
    }

    public enum ValueTypes
    {
        Integer = 0,
        Number = 1,
        Text = 2
    }
}
