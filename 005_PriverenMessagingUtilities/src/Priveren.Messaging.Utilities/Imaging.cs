namespace Priveren.Messaging.Utilities
{

    using System;
    using System.Drawing;

    /// <summary>
    /// Contains helper methods primarily dealing with System.Drawing
    /// </summary>
    public class Imaging
    {
        /// <summary>
        /// Resize an image according to its current size
        /// </summary>
        /// <param name="FullsizeImage"></param>      
        /// <param name="keepAspectRatio">If true, the original aspect ratio will be maintained.</param>
        /// <param name="getCenter">If true, the orginal aspect ratio will be maintained and the center of the image will be returned (for croping images)</param>
        /// <returns></returns>
        public static System.Drawing.Image ResizeImage(System.Drawing.Image FullsizeImage, int heigth, int width, bool keepAspectRatio, bool getCenter)
        {
            int newheight = heigth;

            // Two half turns leave the pixels unchanged but discard any embedded thumbnail, so
            // GetThumbnailImage below scales the full image instead of returning that thumbnail.
            FullsizeImage.RotateFlip(RotateFlipType.Rotate180FlipNone);
            FullsizeImage.RotateFlip(RotateFlipType.Rotate180FlipNone);

            if (keepAspectRatio || getCenter)
            {
                int bmpY = 0;
                // Scale factor from source width to target width, e.g. 800 wide to 200 gives 4.
                double resize = (double)FullsizeImage.Width / (double)width;

                if (getCenter)
                {
                    // Take a band of heigth * resize source rows, centred vertically: an 800x600
                    // source to 200x100 gives 4, a 400-row band and bmpY = (600 - 400) / 2 = 100.
                    bmpY = (int)((FullsizeImage.Height - heigth * resize) / 2);
                    Rectangle section = new Rectangle(new Point(0, bmpY), new Size(FullsizeImage.Width, (int)(heigth * resize)));

                    Bitmap TmpImage = new Bitmap(FullsizeImage);
                    // The caller's image is disposed here, so it must not be used after a
                    // getCenter call.
                    FullsizeImage.Dispose();

                    using (Bitmap SecondTmpImage = new Bitmap(section.Width, section.Height))
                    {
                        Graphics g = Graphics.FromImage(SecondTmpImage);

                        g.DrawImage(TmpImage, 0, 0, section, GraphicsUnit.Pixel);
                        FullsizeImage = SecondTmpImage;

                        TmpImage.Dispose();
                        g.Dispose();

                        // GetThumbnailImage returns a new image, so disposing SecondTmpImage at
                        // the end of the using block leaves the result intact.
                        return FullsizeImage.GetThumbnailImage(width, heigth, null, IntPtr.Zero);
                    }
                }
                else
                    newheight = (int)(FullsizeImage.Height / resize);
            }

            // With keepAspectRatio only, the height follows the width ratio: 800x600 to width 200
            // gives 600 / 4 = 150.
            return FullsizeImage.GetThumbnailImage(width, newheight, null, IntPtr.Zero);
        }
    }
}
