/*
 * Draws a progress bar from two picture boxes by setting the inner box's width to the share of the
 * outer width that the current value covers in the min-max range. Each of the three value setters
 * clamps its input and then resizes the inner box at once. SetPictureBox must therefore run before
 * any of them, or the resize has no boxes to work on.
 */
using SimpleJSON;
using System;
using System.Windows.Forms;

using System.Drawing;

namespace EldeTo
{
    public class CustomProgressBar
    {
        private PictureBox progressOut;
        private PictureBox progressIn;

        private long value = 0;
        private long maxValue = 0;
        private long minValue = 0;

        /// <summary>
        /// Clamps to [minValue, maxValue], then resizes.
        /// </summary>
        public long Value { 
            get { return value; } 
            set {
                if (value > maxValue)
                    this.value = maxValue;
                else if (value < minValue)
                    this.value = minValue;
                else
                    this.value = value;

                // An empty range fills the bar completely. Otherwise the width is scaled, for
                // example min 0, max 200, value 50 and outer width 400 give 400 * 0.25 = 100
                // pixels. The cast to int truncates.
                if (maxValue - minValue == 0)
                    progressIn.Size = progressOut.Size;
                else
                    progressIn.Size = new Size((int)(progressOut.Size.Width * ((double)(this.value - minValue) / (maxValue - minValue))), progressIn.Size.Height);
            } 
            }
        public long MaxValue { 
            get { return maxValue; } 
            set {
                // A maximum below the minimum is raised to the minimum, so the range never goes
                // negative.
                if (value < minValue)
                    maxValue = minValue;
                else
                    maxValue = value;

                if (maxValue - minValue == 0)
                    progressIn.Size = progressOut.Size;
                else
                    progressIn.Size = new Size((int)(progressOut.Size.Width * ((double)(this.value - minValue) / (maxValue - minValue))), progressIn.Size.Height);
            }
        }
        public long MinValue { 
            get { return minValue; } 
            set {
                // A minimum above the maximum is lowered to the maximum.
                if (value > maxValue)
                    minValue = maxValue;
                else
                    minValue = value;

                if (maxValue - minValue == 0)
                    progressIn.Size = progressOut.Size;
                else
                    progressIn.Size = new Size((int)(progressOut.Size.Width*((double)(this.value-minValue) / (maxValue-minValue))), progressIn.Size.Height);
            } 
        }

        /// <summary>
        /// Returns a fraction of the range, or 1 when the range is empty, in line with the
        /// full-width bar.
        /// </summary>
        public double Progress { 
            get {
                if (maxValue - minValue == 0)
                    return 1;
                else
                    return (double)(value - minValue) / (maxValue - minValue); 
            } 
        }

        /// <summary>
        /// Only stores the two boxes and does not redraw them.
        /// </summary>
        public void SetPictureBox(PictureBox progressOut, PictureBox progressIn) { this.progressOut = progressOut; this.progressIn = progressIn; }
    }
}
