/*
 * Enumerations for the Lightroom module, process version, file type and HSL panel state. Only the
 * module enum is a bit-flag set.
 */
using System;

namespace PaddyDotNet
{
    /// <summary>
    /// Each module has its own bit, so values can be OR-ed: Grid | Develop is 0x5. None is the
    /// empty set.
    /// </summary>
    [Flags]
    public enum LightroomModule
    {
        None = 0,
        Grid = 0x1,
        Loupe = 0x2,
        Develop = 0x4,
        Book = 0x8,
        Slideshow = 0x10,
        Print = 0x20,
    }

    public enum LightroomProcess
    {
        Process2010 = 0,
        Process2012 = 1,
    }

    /// <summary>
    /// File types start at 1, so a default zero value matches no member.
    /// </summary>
    public enum LightroomFileType
    {
        Jpeg = 1,
        Raw = 2,
    }

    public enum LightroomHslPanelState
    {
        HslAllOpen,
        HslHueOpen,
        HslSaturationOpen,
        HslLuminosityOpen,
        ColorAllOpen,
        ColorRedOpen,
        ColorOrangeOpen,
        ColorYellowOpen,
        ColorGreenOpen,
        ColorAquaOpen,
        ColorBlueOpen,
        ColorPurpleOpen,
        ColorMagentaOpen,
        BlackAndWhiteOpen,

    }
}
