/*
 * Checks two parts of the device code: that only one exact vendor and product pair in a USB device
 * path counts as the capture device, and that Resolution and Framerate compare by value, so
 * duplicates collapse in a hash set.
 */
using System.Collections.Generic;
using Xunit;

namespace DalbeTo.Tests
{
    public class DalbeToTests
    {
        /// <summary>
        /// The fourth case is the first one in lower case and expects false, so the match is
        /// case-sensitive.
        /// </summary>
        [Theory]
        [InlineData(@"USB\VID_298F&PID_1996&MI_00\7&2A1C5B3F&0&0000", true)]
        [InlineData(@"USB\VID_046D&PID_085B&MI_00\7&1F6C0D2&0&0000", false)]
        [InlineData(@"USB\VID_298F&PID_0001&MI_00\7&2A1C5B3F&0&0000", false)]
        [InlineData(@"usb\vid_298f&pid_1996&mi_00\7&2a1c5b3f&0&0000", false)]
        public void OnlyTheAdapterCountsAsTheCorrectVideoDevice(string deviceId, bool expected)
        {
            Assert.Equal(expected, DeviceProfileHelper.isCorrectVideoDevice(deviceId));
        }

        [Fact]
        public void ResolutionsAndFrameratesAreSetKeys()
        {
            // Adding 1920×1080 twice keeps one entry, while 1080×1920 stays separate, so the order
            // of width and height matters.
            var resolutions = new HashSet<Resolution>
            {
                new Resolution(1920, 1080),
                new Resolution(1920, 1080),
                new Resolution(1080, 1920)
            };
            var framerates = new HashSet<Framerate> { new Framerate(30), new Framerate(30), new Framerate(60) };

            Assert.Equal(2, resolutions.Count);
            Assert.Contains(new Resolution(1920, 1080), resolutions);
            Assert.Contains(new Resolution(1080, 1920), resolutions);
            Assert.Equal(2, framerates.Count);
            Assert.Contains(new Framerate(30), framerates);
        }
    }
}
