/*
 * Tests the window manager against window layouts built by the Show and ShowDevelop helpers. The
 * marker number decides the module. The ComboBox 26 and Edit 168 texts decide the process and file
 * type, and the panel number and label decide where each slider's control sits. The tests check
 * reads as literal, percent and byte, writes by each of those, plain access by class and id, and
 * that lookups keep working while another thread refreshes the handles.
 */
using System;
using System.Threading;
using PaddyDotNet.WindowManagement;
using Xunit;

namespace PaddyDotNet.Tests
{
    public class WindowManagerTests
    {
        [Theory]
        [InlineData(341, LightroomModule.Grid)]
        [InlineData(345, LightroomModule.Loupe)]
        [InlineData(722, LightroomModule.Develop)]
        [InlineData(203, LightroomModule.Book)]
        [InlineData(209, LightroomModule.Slideshow)]
        [InlineData(186, LightroomModule.Print)]
        [InlineData(0, LightroomModule.None)]
        public void GetCurrentModuleReadsTheVisibleMarker(int marker, LightroomModule module)
        {
            // Each marker number maps to its module, and 0 maps to None.
            Lightroom.Show(marker, 400);
            Assert.Equal(module, new WindowManager().GetCurrentModule());
        }

        [Fact]
        public void GetCurrentModuleRefreshesWhenNoMarkerIsVisible()
        {
            Lightroom.Show(341, 400);
            WindowManager wm = new WindowManager();
            // The manager was built while Grid showed. When no known marker is visible,
            // GetCurrentModule refreshes its handles and so finds Develop.
            Lightroom.Show(722, 400);
            Assert.Equal(LightroomModule.Develop, wm.GetCurrentModule());
        }

        [Theory]
        [InlineData("P2012", "IMG_0001.CR2", LightroomProcess.Process2012, LightroomFileType.Raw)]
        [InlineData("P2010", "", LightroomProcess.Process2010, LightroomFileType.Jpeg)]
        [InlineData("P2003", "", LightroomProcess.Process2010, LightroomFileType.Jpeg)]
        public void ProcessAndFileTypeInDevelop(string processText, string fileText, LightroomProcess process, LightroomFileType fileType)
        {
            Lightroom.Show(722, 400, "ComboBox 26 " + processText, "Edit 168 " + fileText);
            WindowManager wm = new WindowManager();
            Assert.Equal(process, wm.GetCurrentProcess());
            Assert.Equal(fileType, wm.GetCurrentFileType());
        }

        [Fact]
        public void DevelopContextThrowsOutsideDevelop()
        {
            Lightroom.Show(341, 400, "ComboBox 26 P2012");
            WindowManager wm = new WindowManager();
            // The exception is compared by type name.
            Assert.Equal("ModuleException", Record.Exception(() => wm.GetCurrentProcess()).GetType().Name);
            Assert.Equal("ModuleException", Record.Exception(() => wm.GetSliderValue(LightroomSlider.Exposure)).GetType().Name);
        }

        [Theory]
        [InlineData(LightroomSlider.Contrast, "+ 25", 25, 62.5, 79)]
        [InlineData(LightroomSlider.Exposure, "− 0.50", -0.5, 45, 57)]
        [InlineData(LightroomSlider.Contrast, "− 100", -100, 0, 0)]
        [InlineData(LightroomSlider.Temperature, "5177", 5177, 30.71, 39)]
        [InlineData(LightroomSlider.Temperature, "7846", 7846, 55.91, 71)]
        [InlineData(LightroomSlider.Temperature, "10434", 10434, 67.72, 86)]
        [InlineData(LightroomSlider.Temperature, "18888", 18888, 85.04, 108)]
        public void GetSliderValueReadsLiteralPercentAndByte(LightroomSlider slider, string text, double literal, double percent, byte value)
        {
            // Only the slider under test gets the text in its own edit (198 for Temperature, 200
            // for Exposure). Edit 201 always gets it, for Contrast.
            Lightroom.ShowDevelop(400, "Edit 198 " + (slider == LightroomSlider.Temperature ? text : "5500"), "Edit 200 " + (slider == LightroomSlider.Exposure ? text : "0"), "Edit 201 " + text);
            LightroomSliderValue result = new WindowManager().GetSliderValue(slider);
            Assert.True(result.ControlFound);
            Assert.Equal(literal, result.LiteralValue);
            Assert.Equal(percent, result.Percent, 2);
            Assert.Equal(value, result.Byte);
        }

        [Fact]
        public void ControlMapHoldsEverySliderForEachProcessAndFileType()
        {
            foreach (string process in new[] { "P2010", "P2012" })
            {
                foreach (string file in new[] { "", "IMG_0001.CR2" })
                {
                    Lightroom.ShowDevelop(400, "ComboBox 26 " + process, "Edit 168 " + file);
                    LightroomSlider[] sliders = (LightroomSlider[])Enum.GetValues(typeof(LightroomSlider));
                    // Every slider in the enum must yield an entry for each of the four process
                    // and file type combinations.
                    Assert.Equal(sliders.Length, new WindowManager().GetSliderValues(sliders).Count);
                }
            }
        }

        [Fact]
        public void GetSliderValueFindsNoControlForAMissingOrEmptyOne()
        {
            Lightroom.ShowDevelop(400, "ComboBox 26 P2010", "Edit 201 ");
            WindowManager wm = new WindowManager();
            // P2010 has no Whites control, and an empty Contrast text counts as no control, while
            // Blacks is present.
            Assert.False(wm.GetSliderValue(LightroomSlider.Whites).ControlFound);
            Assert.False(wm.GetSliderValue(LightroomSlider.Contrast).ControlFound);
            Assert.True(wm.GetSliderValue(LightroomSlider.Blacks).ControlFound);
        }

        /// <summary>
        /// LiteralValue is compared with the control id, so in these layouts each edit reads as its
        /// own id, and 0 means no control. Panel 410 moves green luminosity from 232 to 224, and
        /// the "Hue" or "Grün" label changes which color controls exist and where sharpening sits.
        /// </summary>
        [Theory]
        [InlineData(400, "", LightroomSlider.ColorGreenLuminosity, 232)]
        [InlineData(400, "", LightroomSlider.Sharpening, 242)]
        [InlineData(400, "", LightroomSlider.BlackWhiteRedLuminosity, 0)]
        [InlineData(410, "", LightroomSlider.ColorGreenLuminosity, 224)]
        [InlineData(410, "", LightroomSlider.Sharpening, 242)]
        [InlineData(380, "Static 334 Hue", LightroomSlider.ColorAquaHue, 217)]
        [InlineData(380, "Static 334 Hue", LightroomSlider.ColorAquaSaturation, 0)]
        [InlineData(380, "Static 334 Hue", LightroomSlider.Sharpening, 226)]
        [InlineData(375, "Static 331 Grün", LightroomSlider.ColorGreenSaturation, 214)]
        [InlineData(375, "Static 331 Grün", LightroomSlider.ColorRedHue, 0)]
        [InlineData(375, "Static 331 Grün", LightroomSlider.Sharpening, 221)]
        [InlineData(378, "", LightroomSlider.BlackWhiteBlueLuminosity, 218)]
        [InlineData(378, "", LightroomSlider.ColorRedHue, 0)]
        [InlineData(378, "", LightroomSlider.CamCalBlueSaturation, 258)]
        public void PanelLayoutMovesTheControls(int panel, string label, LightroomSlider slider, int control)
        {
            Lightroom.ShowDevelop(panel, label == "" ? "Static 1 " : label);
            LightroomSliderValue result = new WindowManager().GetSliderValue(slider);
            Assert.Equal(control != 0, result.ControlFound);
            Assert.Equal(control, result.LiteralValue);
        }

        [Fact]
        public void SetSliderValueWritesByValuePercentAndByte()
        {
            Lightroom.ShowDevelop(378);
            WindowManager wm = new WindowManager();
            Assert.True(wm.SetSliderValue(LightroomSlider.Exposure, 1.234));
            Assert.True(wm.SetSliderValuePercent(LightroomSlider.Contrast, 75));
            Assert.True(wm.SetSliderValueByte(LightroomSlider.Sharpening, 127));
            // Panel 378 has no red hue control, so the write answers false.
            Assert.False(wm.SetSliderValue(LightroomSlider.ColorRedHue, 10));

            // 1.234 is written with two decimals as "1.23". Contrast 75 % is −100 + 200 × 0.75 =
            // 50. Sharpening byte 127 is 100 % of 0..150, which gives 150.
            Assert.Equal("1.23", wm.GetControlText("Edit", 200));
            Assert.Equal(1.23, wm.GetSliderValue(LightroomSlider.Exposure).LiteralValue);
            Assert.Equal(50, wm.GetSliderValue(LightroomSlider.Contrast).LiteralValue);
            Assert.Equal(150, wm.GetSliderValue(LightroomSlider.Sharpening).LiteralValue);
            Assert.Equal("150", wm.GetControlText("Edit", 226));

            // Temperature's byte is written back on the piecewise scale it is read on.
            Assert.True(wm.SetSliderValueByte(LightroomSlider.Temperature, 39));
            // Byte 39 is written as 5211, not the 5177 read in the theory, yet it still reads back
            // as byte 39.
            Assert.Equal("5211", wm.GetControlText("Edit", 198));
            Assert.Equal(39, wm.GetSliderValue(LightroomSlider.Temperature).Byte);
        }

        [Fact]
        public void JpegTemperatureIsLinear()
        {
            Lightroom.ShowDevelop(400, "Edit 168 ", "Edit 198 + 25");
            WindowManager wm = new WindowManager();
            Assert.Equal(79, wm.GetSliderValue(LightroomSlider.Temperature).Byte);
            Assert.True(wm.SetSliderValueByte(LightroomSlider.Temperature, 64));
            // On the linear JPEG scale, −100 + 200 × 64 / 127 = 0.79, which is written as "1".
            Assert.Equal("1", wm.GetControlText("Edit", 198));
        }

        [Fact]
        public void SetSliderValueFindsNoControlWhereTheProcessHasNone()
        {
            Lightroom.ShowDevelop(400, "ComboBox 26 P2010");
            Assert.False(new WindowManager().SetSliderValueByte(LightroomSlider.Whites, 64));
        }

        [Fact]
        public void PlainControlAccess()
        {
            Lightroom.ShowDevelop(400);
            WindowManager wm = new WindowManager();
            wm.SetControlText("Edit", 168, "IMG_0002.CR2");
            Assert.Equal("IMG_0002.CR2", wm.GetControlText("Edit", 168));
            // Edit 280 exists in this layout and 281 does not; the 722 marker is visible in
            // develop and 341 is not.
            Assert.True(wm.IsWindowValid("Edit", 280));
            Assert.False(wm.IsWindowValid("Edit", 281));
            Assert.True(wm.IsWindowVisible("AfxWnd100u", 722));
            Assert.False(wm.IsWindowVisible("AfxWnd100u", 341));
            Assert.Equal(400, wm.CountWindows("AfxWnd100u", 313));
        }

        [Fact]
        public void LookupsDuringARefreshStillFindTheControls()
        {
            Lightroom.Show(0, 400);
            WindowManager wm = new WindowManager();
            bool stop = false;
            // With no module shown, each GetCurrentModule refreshes the handles.
            Thread refresher = new Thread(() => { while (!stop) wm.GetCurrentModule(); });
            refresher.Start();
            int missed = 0;
            for (int i = 0; i < 2000; i++)
            {
                // Each lookup must still find the handle while the other thread rebuilds them, and
                // every miss is counted over 2000 tries.
                if (!wm.IsWindowValid("AfxWnd100u", 722, false))
                    missed++;
            }
            stop = true;
            // Joining before the assert stops the refresher before the result is checked.
            refresher.Join();
            Assert.Equal(0, missed);
        }
    }
}
