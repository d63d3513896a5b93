/*
 * Checks the text videoFormatToString gives for a standard format, a resource-backed format,
 * custom formats built from width, height, interlace and fps, and an enum value with no text of
 * its own. format builds a descriptor and leaves the unused fields at 0.
 */
using IxvaNor.Communication;
using Xunit;

namespace IxvaNor.Tests
{
    public class VideoFormatTests
    {
        private static KeyCommCore.VideoFormatDesc format(KeyCommCore.VideoFormats _format, uint _width = 0, uint _height = 0, uint _interlace = 0, uint _fps = 0)
        {
            KeyCommCore.VideoFormatDesc desc = new KeyCommCore.VideoFormatDesc();
            desc.format = _format;
            desc.width = _width;
            desc.height = _height;
            desc.interlace = _interlace;
            desc.fps = _fps;
            return desc;
        }

        [Fact]
        public void formatTextForStandardCustomAndUnknownFormats()
        {
            Assert.Equal("1080i50", KeyCommCore.videoFormatToString(format(KeyCommCore.VideoFormats.VF_1080i50)));
            // The PAL text comes from the embedded resources.
            Assert.Equal("PAL", KeyCommCore.videoFormatToString(format(KeyCommCore.VideoFormats.VF_PAL)));
            // fps is given in thousandths, so 59940 shows as 59.94, and interlace 1 adds the word
            // interlaced.
            Assert.Equal("Custom 1280x720 59.94 interlaced", KeyCommCore.videoFormatToString(format(KeyCommCore.VideoFormats.VF_CUSTOM, 1280, 720, 1, 59940)));
            // 59.999 snaps to 60; 23.976 matches no standard rate and keeps two decimals.
            Assert.Equal("Custom 1920x1080 60", KeyCommCore.videoFormatToString(format(KeyCommCore.VideoFormats.VF_CUSTOM, 1920, 1080, 0, 59999)));
            Assert.Equal("Custom 1920x1080 23.98", KeyCommCore.videoFormatToString(format(KeyCommCore.VideoFormats.VF_CUSTOM, 1920, 1080, 0, 23976)));
            // An out-of-range value cast to VideoFormats shows as No signal.
            Assert.Equal("No signal", KeyCommCore.videoFormatToString(format((KeyCommCore.VideoFormats)99)));
        }
    }
}
