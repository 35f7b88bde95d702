/*
 * Tests Imaging.ResizeImage on bitmaps painted in equal colour bands by Bands: with the aspect
 * ratio kept the height follows the width, and with centre cropping the middle of the scaled image
 * fills the requested size. Colours are compared by ToArgb value.
 */
using System.Drawing;
using Priveren.Messaging.Utilities;
using Xunit;

namespace Priveren.Messaging.Tests.Utilities
{
    public class ImagingTests
    {
        [Fact]
        public void ResizeImage_KeepAspectRatio_ScalesHeightWithWidth()
        {
            using (Bitmap source = Bands(200, 100, false, Color.Red, Color.Blue))
            using (var result = new Bitmap(Imaging.ResizeImage(source, 10, 50, true, false)))
            {
                Assert.Equal(new Size(50, 25), result.Size);
                // x = 10 and x = 40 lie well inside the left and right halves of the 50-wide
                // result, away from the band boundary at 25.
                Assert.Equal(Color.Red.ToArgb(), result.GetPixel(10, 12).ToArgb());
                Assert.Equal(Color.Blue.ToArgb(), result.GetPixel(40, 12).ToArgb());
            }
        }

        [Fact]
        public void ResizeImage_GetCenter_CropsMiddleToRequestedSize()
        {
            // 100 wide to 50 halves the scale, so the 50 high result takes the middle 100 of 300 rows
            using (var result = new Bitmap(Imaging.ResizeImage(Bands(100, 300, true, Color.Red, Color.Lime, Color.Blue), 50, 50, false, true)))
            {
                Assert.Equal(new Size(50, 50), result.Size);
                // All five points, corners 3 pixels in from the edges, fall inside the middle
                // band.
                foreach (Point point in new[] { new Point(3, 3), new Point(46, 3), new Point(25, 25), new Point(3, 46), new Point(46, 46) })
                {
                    Assert.Equal(Color.Lime.ToArgb(), result.GetPixel(point.X, point.Y).ToArgb());
                }
            }
        }

        /// <summary>
        /// Paints the colours as equal bands, top to bottom when stacked is true and otherwise left
        /// to right; integer division leaves the last row or column unpainted when the size is not
        /// a multiple of the colour count.
        /// </summary>
        static Bitmap Bands(int width, int height, bool stacked, params Color[] colours)
        {
            var bitmap = new Bitmap(width, height);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                for (int i = 0; i < colours.Length; i++)
                {
                    using (var brush = new SolidBrush(colours[i]))
                    {
                        graphics.FillRectangle(brush, stacked
                            ? new Rectangle(0, i * height / colours.Length, width, height / colours.Length)
                            : new Rectangle(i * width / colours.Length, 0, width / colours.Length, height));
                    }
                }
            }
            // The caller owns the bitmap and is the one to dispose it.
            return bitmap;
        }
    }
}
