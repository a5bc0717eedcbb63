/*
 * Numeric codes for the Lightroom sliders the program reads and sets, grouped by panel. Every
 * member has an explicit value, so the codes do not follow declaration order, and Enum.GetValues
 * returns them sorted by value rather than as listed here.
 */
namespace PaddyDotNet
{
    /// <summary>
    /// Represents a Lightroom slider
    /// </summary>
    public enum LightroomSlider
    {
        CropAngle = 108,
        SpotRemovalSize = 109,
        SpotRemovalOpacity = 110,

        /// <summary>
        /// Graduated filter codes run 52 to 62, in the same member order as the adjustment brush
        /// codes 200 to 210.
        /// </summary>
        GraduatedFilterTemperature = 52,
        GraduatedFilterTint = 53,
        GraduatedFilterExposure = 54,
        GraduatedFilterContrast = 55,
        GraduatedFilterHighlights = 56,
        GraduatedFilterShadows = 57,
        GraduatedFilterClarity = 58,
        GraduatedFilterSaturation = 59,
        GraduatedFilterSharpness = 60,
        GraduatedFilterNoise = 61,
        GraduatedFilterMoire = 62,

        /// <summary>
        /// Brush codes 200 to 210 match the graduated filter list one to one. The four brush-only
        /// settings below take 122 to 125 instead.
        /// </summary>
        AdjustmentBrushTemperature = 200,
        AdjustmentBrushTint = 201,
        AdjustmentBrushExposure = 202,
        AdjustmentBrushContrast = 203,
        AdjustmentBrushHighlights = 204,
        AdjustmentBrushShadows = 205,
        AdjustmentBrushClarity = 206,
        AdjustmentBrushSaturation = 207,
        AdjustmentBrushSharpness = 208,
        AdjustmentBrushNoise = 209,
        AdjustmentBrushMoire = 210,
        AdjustmentBrushSize = 122,
        AdjustmentBrushFeather = 123,
        AdjustmentBrushFlow = 124,
        AdjustmentBrushDensity = 125,

        /// <summary>
        /// Basic panel codes start at 3 and rise in declaration order through Saturation at 13,
        /// then continue into split toning at 14.
        /// </summary>
        Temperature = 3,
        Tint = 4,

        Exposure = 5,
        Highlights = 6,
        Shadows = 7,
        Blacks = 8,
        Whites = 9,
        Contrast = 10,

        Clarity = 11,
        Vibrance = 12,
        Saturation = 13,

        /// <summary>
        /// Tone curve codes 96 to 99 follow straight after the color block's last code, 95.
        /// </summary>
        ToneCurveHighlights = 96,
        ToneCurveLights = 97,
        ToneCurveDarks = 98,
        ToneCurveShadows = 99,

        /// <summary>
        /// Each color takes three consecutive codes in hue, saturation, luminosity order. Red is
        /// 72, 73, 74 and Orange is 75, 76, 77, so the hue list steps by 3.
        /// </summary>
        ColorRedHue = 72,
        ColorOrangeHue = 75,
        ColorYellowHue = 78,
        ColorGreenHue = 81,
        ColorAquaHue = 84,
        ColorBlueHue = 87,
        ColorPurpleHue = 90,
        ColorMagentaHue = 93,

        /// <summary>
        /// Each color's saturation code is its hue code plus one.
        /// </summary>
        ColorRedSaturation = 73,
        ColorOrangeSaturation = 76,
        ColorYellowSaturation = 79,
        ColorGreenSaturation = 82,
        ColorAquaSaturation = 85,
        ColorBlueSaturation = 88,
        ColorPurpleSaturation = 91,
        ColorMagentaSaturation = 94,

        /// <summary>
        /// Each color's luminosity code is its hue code plus two, ending at 95 for Magenta.
        /// </summary>
        ColorRedLuminosity = 74,
        ColorOrangeLuminosity = 77,
        ColorYellowLuminosity = 80,
        ColorGreenLuminosity = 83,
        ColorAquaLuminosity = 86,
        ColorBlueLuminosity = 89,
        ColorPurpleLuminosity = 92,
        ColorMagentaLuminosity = 95,

        /// <summary>
        /// Black-and-white luminosity runs 100 to 107, in the same color order as the color block.
        /// </summary>
        BlackWhiteRedLuminosity = 100,
        BlackWhiteOrangeLuminosity = 101,
        BlackWhiteYellowLuminosity = 102,
        BlackWhiteGreenLuminosity = 103,
        BlackWhiteAquaLuminosity = 104,
        BlackWhiteBlueLuminosity = 105,
        BlackWhitePurpleLuminosity = 106,
        BlackWhiteMagentaLuminosity = 107,

        SplitToningHighlightHue = 14,
        SplitToningHighightSaturation = 15,
        SplitToningBalance = 16,

        SplitToningShadowHue = 17,
        SplitToningShadowSaturation = 18,

        Sharpening = 19,
        SharpeningRadius = 20,
        SharpeningDetail = 21,
        SharpeningMask = 22,

        NoiseReductionLuminosity = 23,
        NoiseReductionLuminosityDetail = 24,
        NoiseReductionLuminosityContrast = 25,
        NoiseReductionColor = 26,
        NoiseReductionColorDetail = 27,


        /// <summary>
        /// Profile codes 35 and 36 are listed before the manual lens codes 28 to 34 but sort after
        /// them by value.
        /// </summary>
        LensCorrectionProfileDistortion = 35,
        LensCorrectionProfileVignette = 36,

        LensCorrectionDistortion = 28,
        LensCorrectionVertical = 29,
        LensCorrectionHorizontal = 30,
        LensCorrectionRotate = 31,
        LensCorrectionScale = 32,

        LensCorrectionVignetteAmount = 33,
        LensCorrectionVignetteMidpoint = 34,

        PostCropVignetteAmount = 37,
        PostCropVignetteMidpoint = 38,
        PostCropVignetteRoudness = 39,
        PostCropVignetteFeather = 40,
        PostCropVignetteHighlight = 41,

        GrainAmount = 42,
        GrainSize = 43,
        GrainRoughness = 44,

        /// <summary>
        /// Camera calibration runs 45 to 51, just below the graduated filter block at 52.
        /// </summary>
        CamCalShadowTint = 45,
        CamCalRedHue = 46,
        CamCalRedSaturation = 47,
        CamCalGreenHue = 48,
        CamCalGreenSaturation = 49,
        CamCalBlueHue = 50,
        CamCalBlueSaturation = 51,
    }
}
