using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Phone.Tasks;
using NORRAVAN;

namespace NORRAVAN
{
    /// <summary>
    /// Maps a quadrilateral of the source image onto a width-by-height rectangle.
    /// </summary>
    class Perspective
    {
        private int[,] _colorArray;
        public void setColorarray(WriteableBitmap src)
        {
            int w = src.PixelWidth;
            int h = src.PixelHeight;
            // The copy is indexed [x, y] from the row-major Pixels array. setColorarray must run
            // before PerspectiveCorrect.
            _colorArray = new int[w, h];
            for (int i = 0; i < w; ++i)
            {
                for (int j = 0; j < h; ++j)
                {
                    _colorArray[i, j] = src.Pixels[i + j * w];
                }
            }
        }

        public WriteableBitmap PerspectiveCorrect(Point topLeft, Point topRight,
            Point bottomLeft, Point bottomRight,
            int width, int height)
        {
            // Create a destination image
            WriteableBitmap dest = new WriteableBitmap(width, height);

            // Loop through destination image
            // For each destination pixel, compute the approriate source pixel
            for (int i = 0; i < dest.PixelWidth; i++)
            {
                for (int j = 0; j < dest.PixelHeight; j++)
                {

                    // Compute the horizontal ratio
                    double horzFactor = (double) i/(double) width;
                         

                    // Compute the vertical ratio
                    double vertFactor = (double) j/(double) height;
                        

                    // Compute the horizontal components of the interpolated source pixel position
                    double topX = topLeft.X + horzFactor*(topRight.X - topLeft.X);
                    // The point is interpolated along the top and bottom edges, then between those
                    // two points using vertFactor. This is bilinear mapping of the quad.
                    double bottomX = bottomLeft.X + horzFactor*(bottomRight.X - bottomLeft.X);
                    

                    // Compute the vertical components of the interpolated source pixel position
                    double topY = topLeft.Y + horzFactor*(topRight.Y - topLeft.Y);
                    double bottomY = bottomLeft.Y + horzFactor*(bottomRight.Y - bottomLeft.Y);
                    

                    // Finally, compute the interpolated source position and read the
                    // proper source pixel
                    double fx = topX + vertFactor*(bottomX - topX);
                    double fy = topY + vertFactor*(bottomY - topY);
                        


                    // Set the destination pixel to the interpolated source pixel
                    dest.Pixels[i + j*dest.PixelWidth] = ComputeColor(fx, fy);
                }
            }

            // Return the new image with perspective correction
            return dest;
        }

        private struct Color
        {
            public float R;
            public float G;
            public float B;

            public Color(int bits)
            {
                // Unpacks ARGB, and alpha is dropped.
                R = (byte) ((bits >> 16) & 255);
                G = (byte) ((bits >> 8) & 255);
                B = (byte) (bits & 255);
            }

            public Color(int r, int g, int b)
            {
                R = r;
                G = g;
                B = b;
            }

            public int color
            {
                get
                {
                    // -16777216 is 0xFF000000, so the result is fully opaque. The setter does
                    // nothing.
                    return (-16777216 | ((byte) R << 16) | ((byte) G << 8) | (byte) B);
                }
                set { }
            }
        }

        private int ComputeColor(double x, double y)
        {
            // Compute fractional components
            double fX = x - ((int) x);
            double fY = y - ((int) y);

            // Get color for each of the four source pixels
            Color a = new Color(_colorArray[(int) x + 1, (int) y + 1]);
            Color b = new Color(_colorArray[(int) x + 1, (int) y]);
            Color c = new Color(_colorArray[(int) x, (int) y + 1]);
            Color d = new Color(_colorArray[(int) x, (int) y]);

            // Compute distances between the destination point and the source pixel opposite each one
            double distA = Math.Sqrt(fX*fX + fY*fY);
            double distB = Math.Sqrt(fX*fX + (1 - fY)*(1 - fY));
            double distC = Math.Sqrt((1 - fX)*(1 - fX) + fY*fY);
            double distD = Math.Sqrt((1 - fX)*(1 - fX) + (1 - fY)*(1 - fY));

            // Scale them so that smaller distances get higher weights and they all add up to 1
            double scaleFactor = 1f/(distA + distB + distC + distD);
            distA *= scaleFactor;
            distB *= scaleFactor;
            distC *= scaleFactor;
            distD *= scaleFactor;

            // Interpolate the destination point's color
            double red = distA*a.R + distB*b.R + distC*c.R + distD*d.R;
            double green = distA*a.G + distB*b.G + distC*c.G + distD*d.G;
            double blue = distA*a.B + distB*b.B + distC*c.B + distD*d.B;

            // Volia! We are done interpolating our destination pixel and return the computed color.
            return (-16777216
                    | ((int) red << 16)
                    | ((int) green << 8)
                    | (int) blue);
        }
    }
}
