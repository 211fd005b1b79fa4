/*
 * A crop overlay with four draggable corner handles: c1 top-left, c2 top-right, c3 bottom-left and
 * c4 bottom-right. Each handle is moved by its own TranslateTransform, as an offset from its
 * corner of the control. The crop rectangle is kept in rX, rY, rW and rH, and four polygons shade
 * everything outside it. calibrate places the rectangle and rebuilds the shading; each drag
 * handler then shifts its handle and redraws the edges it touches. In rectangle mode a drag also
 * moves the neighbouring handles, while polygon mode moves only the dragged corner, so the region
 * can become any quadrilateral.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace torroFen
{
    public partial class cropper : UserControl
    {
        /// <summary>
        /// Smallest allowed width or height of the crop region; a drag that brings the inner
        /// corners within this distance resets the whole cropper.
        /// </summary>
        private const int mincrop = 80;
        private TranslateTransform move1;
        private TranslateTransform move2;
        private TranslateTransform move3;
        private TranslateTransform move4;
        /// <summary>
        /// Crop rectangle in control coordinates; area reads and writes these directly.
        /// </summary>
        private double rW = 480;
        private double rH = 800;
        private double rX = 0;
        private double rY = 0;
        /// <summary>
        /// When true, the handles are rounded and move on their own, and polTop and polBot gain two
        /// extra points so that their inner edges can slant.
        /// </summary>
        public bool polygon = false;

        public cropper()
        {
            InitializeComponent();
            move1 = new TranslateTransform(); move2 = new TranslateTransform(); move3 = new TranslateTransform(); move4 = new TranslateTransform();
            c1.RenderTransform = move1; c2.RenderTransform = move2; c3.RenderTransform = move3; c4.RenderTransform = move4;
            c1.ManipulationDelta += new EventHandler<ManipulationDeltaEventArgs>(c1_ManipulationDelta);
            c2.ManipulationDelta += new EventHandler<ManipulationDeltaEventArgs>(c2_ManipulationDelta);
            c3.ManipulationDelta += new EventHandler<ManipulationDeltaEventArgs>(c3_ManipulationDelta);
            c4.ManipulationDelta += new EventHandler<ManipulationDeltaEventArgs>(c4_ManipulationDelta);
        }

        public void calibrate(bool initial)
        {
            // Starts from the full control, insets 32 at the top and left, then takes 40 more off
            // the width and height. For a 480 by 800 control this gives rX 32, rY 32, rW 408 and
            // rH 728. Handle offsets are added to, not set, so reset zeroes them first.
            rW = Width; rH = Height;
            rX = 0; rY = 0;
            // In polygon mode the handles get a radius of 32 and are shifted 32 outward past their
            // corner.
            c1.RadiusX = c1.RadiusY = polygon ? 32 : 0;
            c2.RadiusX = c2.RadiusY = polygon ? 32 : 0;
            c3.RadiusX = c3.RadiusY = polygon ? 32 : 0;
            c4.RadiusX = c4.RadiusY = polygon ? 32 : 0;
            c1.Margin = new Thickness(polygon ? -32 : 0, polygon ? -32 : 0, 0, 0);
            c2.Margin = new Thickness(0, polygon ? -32 : 0, polygon ? -32 : 0, 0);
            c3.Margin = new Thickness(polygon ? -32 : 0, 0, 0, polygon ? -32 : 0);
            c4.Margin = new Thickness(0, 0, polygon ? -32 : 0, polygon ? -32 : 0);
            double dX = 32; double dY = 32;
            rW -= dX; rX += dX; rY += dY; rH -= dY;
            move1.X += dX; move1.Y += dY;
            move2.Y = rY;
            move3.X = rX;
            dX = -40; dY = -40;
            rW += dX; rH += dY;
            move4.X += dX; move4.Y += dY; move2.X += dX; move3.Y += dY;
            // polTop and polBot hold four points in rectangle mode and six in polygon mode; the
            // count checks let calibrate switch modes repeatedly without adding or removing the
            // extra points twice.
            if (polygon)
            {
                if (polTop.Points.Count == 4)
                {
                    polTop.Points.Add(new Point());
                    polTop.Points.Add(new Point());
                    polBot.Points.Add(new Point());
                    polBot.Points.Add(new Point());
                }
            }
            else
            {
                if (polTop.Points.Count > 4) { polTop.Points.RemoveAt(4); polTop.Points.RemoveAt(4); polBot.Points.RemoveAt(4); polBot.Points.RemoveAt(4); }
            }
            // The shading tiles the area outside the rectangle: polLeft and polRight fill the
            // sides between rY and rY+rH, polTop fills everything above rY, and polBot fills
            // everything below rY+rH.
            polLeft.Points[0] = new Point(0, rY); polLeft.Points[1] = new Point(rX, rY);
            polLeft.Points[2] = new Point(rX, rY + rH); polLeft.Points[3] = new Point(0, rY + rH);
            polRight.Points[0] = new Point(rW + rX, rY); polRight.Points[1] = new Point(Width, rY);
            polRight.Points[2] = new Point(Width, rY + rH); polRight.Points[3] = new Point(rW + rX, rY + rH);
            polTop.Points[0] = new Point(0, 0); polTop.Points[1] = new Point(Width, 0); polTop.Points[2] = new Point(Width, rY);
            polBot.Points[0] = new Point(0, rY + rH);
            // In polygon mode the inner edges of polTop and polBot run through the crop corners
            // (points 3 and 4 of polTop, points 1 and 2 of polBot), which the handlers later move
            // one at a time.
            if (polygon)
            {
                polTop.Points[3] = new Point(rX + rW, rY); polTop.Points[4] = new Point(rX, rY); polTop.Points[5] = new Point(0, rY);
                polBot.Points[1] = new Point(rX, rY + rH); polBot.Points[2] = new Point(rX + rW, rY + rH); polBot.Points[3] = new Point(Width, rY + rH);
                polBot.Points[4] = new Point(Width, Height); polBot.Points[5] = new Point(0, Height);
            }
            else
            {
                polTop.Points[3] = new Point(0, rY);
                polBot.Points[1] = new Point(Width, rY + rH); polBot.Points[2] = new Point(Width, Height); polBot.Points[3] = new Point(0, Height);
            }
        }

        public void reset()
        {
            // Subtracting each value from itself zeroes the offsets before calibrate adds its
            // fixed insets back.
            move1.X -= move1.X; move1.Y -= move1.Y;
            move2.X -= move2.X; move2.Y -= move2.Y;
            move3.X -= move3.X; move3.Y -= move3.Y;
            move4.X -= move4.X; move4.Y -= move4.Y;
            calibrate(false);
        }

        private void c3_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            double dX, dY;
            dX = e.DeltaManipulation.Translation.X;
            dY = e.DeltaManipulation.Translation.Y;
            // A delta that would push the bottom-left inner corner to or past the bottom or left
            // edge is dropped without changing anything.
            if (polLeft.Points[2].Y + dY >= Height || polLeft.Points[2].X + dX <= 0) return;
            rW -= dX; rX += dX;
            rH += dY;
            // The size test reads the corners as the previous delta left them, while rW and rH
            // already include this one. A region at or below mincrop restores the default layout.
            if (polRight.Points[3].X - polLeft.Points[2].X <= mincrop || polLeft.Points[2].Y - polLeft.Points[1].Y <= mincrop) { reset(); return; }
            move3.X += dX; move3.Y += dY;
            // Rectangle mode drags c1 sideways and c4 vertically along with c3, then rebuilds
            // every edge on the left or bottom from the rectangle fields.
            if (!polygon)
            {
                move1.X = rX;
                move4.Y += dY;
                polBot.Points[0] = new Point(0, rY + rH); polBot.Points[1] = new Point(Width, rY + rH);
                polRight.Points[2] = new Point(Width, rY + rH); polRight.Points[3] = new Point(rW + rX, rY + rH);
                polLeft.Points[2] = new Point(rX, rY + rH); polLeft.Points[3] = new Point(0, rY + rH);
                polLeft.Points[1] = new Point(rX, rY);
            }
            else
            {
                // c3 rests at the bottom-left corner, so its position is its offset plus (0,
                // Height). The same point goes into both polLeft and polBot so the shading stays
                // joined.
                polLeft.Points[2] = polBot.Points[1] = new Point(move3.X, Height + move3.Y);
                polLeft.Points[3] = polBot.Points[0] = new Point(0, Height + move3.Y);
            }
        }

        private void c4_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            double dX, dY;
            dX = e.DeltaManipulation.Translation.X;
            dY = e.DeltaManipulation.Translation.Y;
            // Drops a delta that would carry the bottom-right inner corner to the bottom or right
            // edge.
            if (polRight.Points[3].Y + dY >= Height || polRight.Points[3].X + dX >= Width) return;
            rW += dX;
            rH += dY;
            if (polRight.Points[3].X - polLeft.Points[2].X <= mincrop || polRight.Points[3].Y - polRight.Points[0].Y <= mincrop) { reset(); return; }
            move4.X += dX; move4.Y += dY;
            if (!polygon)
            {
                // Keeps the shape a rectangle by moving c2 sideways and c3 vertically by the same
                // delta.
                move2.X += dX; move3.Y += dY;
                polLeft.Points[2] = new Point(rX, rY + rH); polLeft.Points[3] = new Point(0, rY + rH);
                polRight.Points[0] = new Point(rW + rX, rY);
                polBot.Points[0] = new Point(0, rY + rH); polBot.Points[1] = new Point(Width, rY + rH);
                polRight.Points[2] = new Point(Width, rY + rH); polRight.Points[3] = new Point(rW + rX, rY + rH);
            }
            else
            {
                // c4 rests at the bottom-right corner, so its position is its offset plus (Width,
                // Height).
                polBot.Points[2] = polRight.Points[3] = new Point(Width + move4.X, Height + move4.Y);
                polBot.Points[3] = polRight.Points[2] = new Point(Width, Height + move4.Y);
            }
        }

        private void c1_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            double dX, dY;
            dX = e.DeltaManipulation.Translation.X;
            dY = e.DeltaManipulation.Translation.Y;
            // Drops a delta that would reach the left or top edge. Moving the top-left corner
            // shifts rX and rY and shrinks rW and rH by the same amounts.
            if (polLeft.Points[1].X + dX <= 0 || polLeft.Points[1].Y + dY <= 0) return;
            rW -= dX; rX += dX;
            rY += dY; rH -= dY;
            if (polRight.Points[0].X - polLeft.Points[1].X <= mincrop || polLeft.Points[2].Y - polLeft.Points[1].Y <= mincrop) { reset(); return; }
            move1.X += dX; move1.Y += dY;
            if (!polygon)
            {
                // c2 and c3 are set to absolute values rather than nudged, because their
                // transforms hold offsets from the top and left edges, which equal rY and rX.
                move2.Y = rY;
                move3.X = rX;
                polLeft.Points[0] = new Point(0, rY); polLeft.Points[1] = new Point(rX, rY);
                polLeft.Points[2] = new Point(rX, rY + rH); polLeft.Points[3] = new Point(0, rY + rH);
                polRight.Points[0] = new Point(rW + rX, rY); polRight.Points[1] = new Point(Width, rY);
                polTop.Points[2] = new Point(Width, rY);
                polTop.Points[3] = new Point(0, rY);
            }
            else
            {
                // c1 rests at the origin, so its offset is its position.
                polTop.Points[4] = polLeft.Points[1] = new Point(move1.X, move1.Y);
                polTop.Points[5] = polLeft.Points[0] = new Point(0, move1.Y);
            }
        }

        private void c2_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            double dX, dY;
            dX = e.DeltaManipulation.Translation.X;
            dY = e.DeltaManipulation.Translation.Y;
            // Drops a delta that would reach the right or top edge.
            if (polRight.Points[0].X + dX >= Width || polRight.Points[0].Y + dY <= 0) return;
            rW += dX;
            rY += dY; rH -= dY;
            if (polRight.Points[0].X - polLeft.Points[1].X <= mincrop || polRight.Points[3].Y - polRight.Points[0].Y <= mincrop) { reset(); return; }
            move2.X += dX; move2.Y += dY;
            if (!polygon)
            {
                // Moves c1 to the new top and moves c4 sideways together with c2.
                move1.Y = rY;
                move4.X += dX;
                polRight.Points[0] = new Point(rX + rW, rY); polRight.Points[1] = new Point(Width, rY);
                polRight.Points[2] = new Point(Width, rY + rH); polRight.Points[3] = new Point(rW + rX, rY + rH);
                polLeft.Points[0] = new Point(0, rY); polLeft.Points[1] = new Point(rX, rY);
                polTop.Points[3] = new Point(0, rY); polTop.Points[2] = new Point(Width, rY);
            }
            else
            {
                // c2 rests at the top-right corner, so its position is its offset plus (Width, 0).
                polTop.Points[3] = polRight.Points[0] = new Point(Width + move2.X, move2.Y);
                polTop.Points[2] = polRight.Points[1] = new Point(Width, move2.Y);
            }
        }

        /// <summary>
        /// Setting area stores the rectangle only; the handles and shading stay where they are
        /// until a drag or calibrate redraws them, and calibrate overwrites these fields.
        /// </summary>
        public Rect area
        {
            get { return new Rect(rX, rY, rW, rH); }
            set { rY = value.Top; rX = value.Left; rW = value.Width; rH = value.Height; }
        }

        /// <summary>
        /// Inner corners in the order top-left, top-right, bottom-left, bottom-right. They are read
        /// from the shading polygons, so a polygon-mode quadrilateral is returned as drawn.
        /// </summary>
        public Point[] points
        {
            get
            {
                return new Point[] {polLeft.Points[1], polRight.Points[0],
                    polLeft.Points[2], polRight.Points[3]};
            }
            set { }
        }
    }
}
