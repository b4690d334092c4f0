/*
 * Tests CustomProgressBar through a 200-pixel frame and a zero-width fill box, checking that fill
 * width and Progress follow Value.
 */
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace EldeTo.Tests
{
    public class CustomProgressBarTests
    {
        private readonly PictureBox progressOut = new PictureBox { Size = new Size(200, 20) };
        private readonly PictureBox progressIn = new PictureBox { Size = new Size(0, 20) };
        private readonly CustomProgressBar bar = new CustomProgressBar();

        public CustomProgressBarTests()
        {
            bar.SetPictureBox(progressOut, progressIn);
        }

        [Fact]
        public void FillFollowsValueHeldWithinMinAndMax()
        {
            // With min 10 and max 110, value 35 gives (35-10)/100 = 0.25, and 0.25 of 200 pixels
            // is 50.
            bar.MaxValue = 110;
            bar.MinValue = 10;
            bar.Value = 35;
            Assert.Equal(50, progressIn.Width);
            Assert.Equal(0.25, bar.Progress);

            // Values outside the range are clamped to the nearest bound before the fill is sized.
            bar.Value = 500;
            Assert.Equal(110, bar.Value);
            Assert.Equal(200, progressIn.Width);
            bar.Value = -5;
            Assert.Equal(10, bar.Value);
            Assert.Equal(0, progressIn.Width);
        }

        [Fact]
        public void EqualMinAndMaxFillTheFrame()
        {
            // Neither bound is set, so this relies on equal defaults; a zero-width range counts as
            // complete.
            bar.Value = 0;
            Assert.Equal(progressOut.Size, progressIn.Size);
            Assert.Equal(1, bar.Progress);
        }
    }
}
