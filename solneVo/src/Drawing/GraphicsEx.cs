using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace solneVo.Drawing
{
    /// <summary>
    /// Drawing with colours instead of pens and brushes, the library's fills (FillTypeEnum),
    /// borders (BorderMode) and images. Everything is drawn with System.Drawing.
    /// In the two-colour fills the first colour is the centre (or start) colour and the second
    /// the edge (or end) colour. "edge" rounds the corners: the three pixels at each corner of a
    /// rectangle (the corner and its two neighbours along the sides) are not drawn as part of it.
    /// </summary>
    public static class GraphicsEx
    {
        /// <summary>
        /// Default centre position and centre height, in percent, of GradientWheel when it comes
        /// through FillRectangle.
        /// </summary>
        private const byte WheelCenter = 50;
        private const byte WheelCenterHeight = 20;

        /// <summary>
        /// Scales a 96-DPI size to the DPI of g. 8 gives 8 at 96 DPI and 16 at 192 DPI.
        /// </summary>
        public static int GetDpiX(this Graphics g, int x)
        {
            return Convert.ToInt32(x * g.DpiX / 96f);
        }

        #region Fills

        public static void FillRectangle(this Graphics g, int x, int y, int width, int height, Color color)
        {
            using (SolidBrush brush = new SolidBrush(color))
            {
                g.FillRectangle(brush, x, y, width, height);
            }
        }

        /// <summary>
        /// Fills rect with fillType:
        /// Solid: color1.
        /// Gradient: from color1 to color2 along fillDirection.
        /// GradientLabel: color1 across the middle half, fading to color2 at both ends.
        /// GrandientTwoLines: GradientTwoLines of color1.
        /// GradientWheel: GradientWheel with the centre at 50% and 20% high.
        /// Radial: color1 at the centre, color2 at the corners.
        /// Glass: a light half of color1 and a half from color1 to color2.
        /// With edge the corners are rounded.
        /// </summary>
        public static void FillRectangle(this Graphics g, Rectangle rect, FillTypeEnum fillType, FillDirection fillDirection, Color color1, Color color2, bool edge)
        {
            if (rect.Width <= 0 || rect.Height <= 0)
            {
                return;
            }
            GraphicsState state = g.Save();
            try
            {
                if (edge)
                {
                    ExcludeCorners(g, rect.X, rect.Y, rect.Width, rect.Height);
                }
                switch (fillType)
                {
                    case FillTypeEnum.Solid:
                        FillRectangle(g, rect.X, rect.Y, rect.Width, rect.Height, color1);
                        break;
                    case FillTypeEnum.Gradient:
                        FillLinear(g, rect, fillDirection, new Color[] { color1, color2 }, new float[] { 0f, 1f });
                        break;
                    case FillTypeEnum.GradientLabel:
                        FillLinear(g, rect, fillDirection, new Color[] { color2, color1, color1, color2 }, new float[] { 0f, 0.25f, 0.75f, 1f });
                        break;
                    case FillTypeEnum.GrandientTwoLines:
                        GradientTwoLines(g, rect, color1, fillDirection);
                        break;
                    case FillTypeEnum.GradientWheel:
                        GradientWheel(g, rect, color1, color2, fillDirection, WheelCenter, WheelCenterHeight);
                        break;
                    case FillTypeEnum.Radial:
                        FillRadial(g, rect, color1, color2);
                        break;
                    case FillTypeEnum.Glass:
                        FillGlass(g, rect, color1, color2, fillDirection);
                        break;
                }
            }
            finally
            {
                g.Restore(state);
            }
        }

        /// <summary>
        /// Two gradients of one colour split at the middle line across fillDirection: the first
        /// half runs from a light shade (+64) to color, the second from a dark shade (-32) to
        /// color, so the halves meet at a visible line.
        /// </summary>
        public static void GradientTwoLines(this Graphics g, Rectangle rect, Color color, FillDirection fillDirection)
        {
            Rectangle first, second;
            SplitHalves(rect, fillDirection, out first, out second);
            FillLinear(g, first, fillDirection, new Color[] { ColorTranslator.BrightColor(color, 64), color }, new float[] { 0f, 1f });
            FillLinear(g, second, fillDirection, new Color[] { ColorTranslator.BrightColor(color, -32), color }, new float[] { 0f, 1f });
        }

        /// <summary>
        /// A band of centerColor, pCenterHeight percent of the size along fillDirection and
        /// centred at pCenter percent, fading to edgeColor at both ends, like a lit wheel.
        /// Example: 50 and 20 on a 100 px high rectangle give centerColor from 40 to 60.
        /// </summary>
        public static void GradientWheel(this Graphics g, Rectangle rect, Color centerColor, Color edgeColor, FillDirection fillDirection, byte pCenter, byte pCenterHeight)
        {
            float start = Math.Max(0f, Math.Min(1f, (pCenter - pCenterHeight / 2f) / 100f));
            float end = Math.Max(start, Math.Min(1f, (pCenter + pCenterHeight / 2f) / 100f));

            List<Color> colors = new List<Color>();
            List<float> positions = new List<float>();
            if (start > 0f)
            {
                colors.Add(edgeColor);
                positions.Add(0f);
            }
            colors.Add(centerColor);
            positions.Add(start);
            if (end > start)
            {
                colors.Add(centerColor);
                positions.Add(end);
            }
            if (end < 1f)
            {
                colors.Add(edgeColor);
                positions.Add(1f);
            }
            FillLinear(g, rect, fillDirection, colors.ToArray(), positions.ToArray());
        }

        /// <summary>
        /// Gradient from color1 at (x1, y1) to color2 at (x2, y2) along fillDirection. (x2, y2)
        /// is just outside the filled area, as in GDI's GradientFill.
        /// </summary>
        public static void GradientFill(this Graphics g, int x1, int y1, int x2, int y2, Color color1, Color color2, FillDirection fillDirection)
        {
            FillLinear(g, new Rectangle(x1, y1, x2 - x1, y2 - y1), fillDirection, new Color[] { color1, color2 }, new float[] { 0f, 1f });
        }

        /// <summary>
        /// TopToBottom and Top run down the rectangle, LeftToRight and Horizontal across it.
        /// </summary>
        private static bool IsVertical(FillDirection fillDirection)
        {
            return fillDirection == FillDirection.TopToBottom || fillDirection == FillDirection.Top;
        }

        private static void SplitHalves(Rectangle rect, FillDirection fillDirection, out Rectangle first, out Rectangle second)
        {
            if (IsVertical(fillDirection))
            {
                int half = rect.Height / 2;
                first = new Rectangle(rect.X, rect.Y, rect.Width, half);
                second = new Rectangle(rect.X, rect.Y + half, rect.Width, rect.Height - half);
            }
            else
            {
                int half = rect.Width / 2;
                first = new Rectangle(rect.X, rect.Y, half, rect.Height);
                second = new Rectangle(rect.X + half, rect.Y, rect.Width - half, rect.Height);
            }
        }

        /// <summary>
        /// Linear gradient through colors at positions (0 to 1) along fillDirection. An empty
        /// rectangle draws nothing.
        /// </summary>
        private static void FillLinear(Graphics g, Rectangle rect, FillDirection fillDirection, Color[] colors, float[] positions)
        {
            if (rect.Width <= 0 || rect.Height <= 0)
            {
                return;
            }
            if (colors.Length == 1)
            {
                FillRectangle(g, rect.X, rect.Y, rect.Width, rect.Height, colors[0]);
                return;
            }
            bool vertical = IsVertical(fillDirection);
            // The gradient runs over pixel centres, so the first and last rows (or columns) get
            // exactly the first and last colours; flipping the tiles keeps the outside from
            // wrapping to the other end's colour.
            PointF p1, p2;
            if (vertical)
            {
                p1 = new PointF(rect.X, rect.Y + 0.5f);
                p2 = new PointF(rect.X, rect.Bottom - 0.5f);
            }
            else
            {
                p1 = new PointF(rect.X + 0.5f, rect.Y);
                p2 = new PointF(rect.Right - 0.5f, rect.Y);
            }
            if (p1 == p2)
            {
                FillRectangle(g, rect.X, rect.Y, rect.Width, rect.Height, colors[0]);
                return;
            }
            using (LinearGradientBrush brush = new LinearGradientBrush(p1, p2, colors[0], colors[colors.Length - 1]))
            {
                if (colors.Length > 2)
                {
                    ColorBlend blend = new ColorBlend(colors.Length);
                    blend.Colors = colors;
                    blend.Positions = positions;
                    brush.InterpolationColors = blend;
                }
                brush.WrapMode = WrapMode.TileFlipXY;
                g.FillRectangle(brush, rect);
            }
        }

        /// <summary>
        /// centerColor in the middle, edgeColor on the ellipse through the four corners.
        /// </summary>
        private static void FillRadial(Graphics g, Rectangle rect, Color centerColor, Color edgeColor)
        {
            FillRectangle(g, rect.X, rect.Y, rect.Width, rect.Height, edgeColor);
            float rx = rect.Width / (float)Math.Sqrt(2);
            float ry = rect.Height / (float)Math.Sqrt(2);
            float cx = rect.X + rect.Width / 2f;
            float cy = rect.Y + rect.Height / 2f;
            using (GraphicsPath path = new GraphicsPath())
            {
                path.AddEllipse(cx - rx, cy - ry, 2 * rx, 2 * ry);
                using (PathGradientBrush brush = new PathGradientBrush(path))
                {
                    brush.CenterPoint = new PointF(cx, cy);
                    brush.CenterColor = centerColor;
                    brush.SurroundColors = new Color[] { edgeColor };
                    g.FillRectangle(brush, rect);
                }
            }
        }

        /// <summary>
        /// The first half along fillDirection is the shine, from color +96 to color +32; the
        /// second half runs from color to glowColor.
        /// </summary>
        private static void FillGlass(Graphics g, Rectangle rect, Color color, Color glowColor, FillDirection fillDirection)
        {
            Rectangle first, second;
            SplitHalves(rect, fillDirection, out first, out second);
            FillLinear(g, first, fillDirection, new Color[] { ColorTranslator.BrightColor(color, 96), ColorTranslator.BrightColor(color, 32) }, new float[] { 0f, 1f });
            FillLinear(g, second, fillDirection, new Color[] { color, glowColor }, new float[] { 0f, 1f });
        }

        #endregion

        #region Text and lines

        public static void DrawString(this Graphics g, string s, Font font, Color color, int x, int y)
        {
            using (SolidBrush brush = new SolidBrush(color))
            {
                g.DrawString(s, font, brush, x, y);
            }
        }

        /// <summary>
        /// Lays s out in rect with the two alignments, then moves it by dx, dy.
        /// </summary>
        public static void DrawString(this Graphics g, string s, Rectangle rect, Font font, Color color, StringAlignment alignment, StringAlignment lineAlignment, int dx, int dy)
        {
            using (SolidBrush brush = new SolidBrush(color))
            using (StringFormat format = new StringFormat())
            {
                format.Alignment = alignment;
                format.LineAlignment = lineAlignment;
                g.DrawString(s, font, brush, new RectangleF(rect.X + dx, rect.Y + dy, rect.Width, rect.Height), format);
            }
        }

        public static void DrawLine(this Graphics g, Color color, int width, int x1, int y1, int x2, int y2)
        {
            using (Pen pen = new Pen(color, width))
            {
                g.DrawLine(pen, x1, y1, x2, y2);
            }
        }

        /// <summary>
        /// Fills the label rectangle with fillType (backColor first, gradientColor second, see
        /// FillRectangle), then draws text in foreColor in it, inset by margin on the left and
        /// right and moved by textX, textY.
        /// </summary>
        public static void DrawLabel(this Graphics g, string text, int textX, int textY, Font font, Color foreColor, Color backColor, StringAlignment alignment, StringAlignment lineAlignment, int x, int y, int width, int height, int margin, Color gradientColor, FillTypeEnum fillType, FillDirection fillDirection, bool edge)
        {
            Rectangle rect = new Rectangle(x, y, width, height);
            FillRectangle(g, rect, fillType, fillDirection, backColor, gradientColor, edge);
            rect = new Rectangle(x + margin, y, width - 2 * margin, height);
            DrawString(g, text, rect, font, foreColor, alignment, lineAlignment, textX, textY);
        }

        #endregion

        #region Borders

        /// <summary>
        /// Border of x, y, width, height. With edge the corners are rounded and the twelve corner
        /// pixels get edgeColors, in the order of BitmapEx.GetEdgeColors (the colours behind the
        /// rectangle, so the corners show the background).
        /// </summary>
        public static void DrawRectangle(this Graphics g, Color[] edgeColors, Color color, int x, int y, int width, int height, BorderMode mode, bool edge)
        {
            DrawBorder(g, edgeColors, color, x, y, width, height, mode, edge);
        }

        /// <summary>
        /// As above, the rounded corners painted in backColor.
        /// </summary>
        public static void DrawRectangle(this Graphics g, Color backColor, Color color, int x, int y, int width, int height, BorderMode mode, bool edge)
        {
            Color[] corners = new Color[12];
            for (int i = 0; i < corners.Length; i++)
            {
                corners[i] = backColor;
            }
            DrawBorder(g, corners, color, x, y, width, height, mode, edge);
        }

        /// <summary>
        /// As above for a rectangle lying at offsetX, offsetY in its parent's buffer. That buffer
        /// is not reachable through g, so with edge the corner pixels keep what g already holds
        /// there (the face drawing put the parent's colours there).
        /// </summary>
        public static void DrawRectangle(this Graphics g, int offsetX, int offsetY, Color color, int x, int y, int width, int height, BorderMode mode, bool edge)
        {
            DrawBorder(g, null, color, x, y, width, height, mode, edge);
        }

        /// <summary>
        /// FixedSingle: a one-pixel frame of color. Fixed3D: that frame with a raised inner
        /// frame, light (color +96) at the top and left, dark (color -48) at the bottom and
        /// right. None draws nothing.
        /// </summary>
        private static void DrawBorder(Graphics g, Color[] edgeColors, Color color, int x, int y, int width, int height, BorderMode mode, bool edge)
        {
            if (mode == BorderMode.None || width <= 0 || height <= 0)
            {
                return;
            }
            GraphicsState state = g.Save();
            try
            {
                if (edge)
                {
                    ExcludeCorners(g, x, y, width, height);
                }
                FrameRectangle(g, color, color, x, y, width, height);
                if (mode == BorderMode.Fixed3D)
                {
                    FrameRectangle(g, ColorTranslator.BrightColor(color, 96), ColorTranslator.BrightColor(color, -48), x + 1, y + 1, width - 2, height - 2);
                }
            }
            finally
            {
                g.Restore(state);
            }
            if (edge)
            {
                if (edgeColors != null)
                {
                    Point[] points = EdgePoints(x, y, width, height);
                    for (int i = 0; i < points.Length; i++)
                    {
                        FillRectangle(g, points[i].X, points[i].Y, 1, 1, edgeColors[i]);
                    }
                }
                // The pixel diagonally inside each corner joins the frame around the cut.
                FillRectangle(g, x + 1, y + 1, 1, 1, color);
                FillRectangle(g, x + 1, y + height - 2, 1, 1, color);
                FillRectangle(g, x + width - 2, y + 1, 1, 1, color);
                FillRectangle(g, x + width - 2, y + height - 2, 1, 1, color);
            }
        }

        /// <summary>
        /// One-pixel frame on the inside of x, y, width, height: topLeft on the top and left
        /// sides, bottomRight on the bottom and right.
        /// </summary>
        private static void FrameRectangle(Graphics g, Color topLeft, Color bottomRight, int x, int y, int width, int height)
        {
            if (width <= 0 || height <= 0)
            {
                return;
            }
            FillRectangle(g, x, y, width, 1, topLeft);
            FillRectangle(g, x, y, 1, height, topLeft);
            FillRectangle(g, x, y + height - 1, width, 1, bottomRight);
            FillRectangle(g, x + width - 1, y, 1, height, bottomRight);
        }

        /// <summary>
        /// The twelve corner pixels in the order of BitmapEx.GetEdgeColors/SetEdgeColors.
        /// </summary>
        private static Point[] EdgePoints(int x, int y, int width, int height)
        {
            return new Point[]
            {
                new Point(x, y), new Point(x, y + 1), new Point(x + 1, y),
                new Point(x, y + height - 1), new Point(x + 1, y + height - 1), new Point(x, y + height - 2),
                new Point(x + width - 1, y), new Point(x + width - 1, y + 1), new Point(x + width - 2, y),
                new Point(x + width - 1, y + height - 1), new Point(x + width - 2, y + height - 1), new Point(x + width - 1, y + height - 2)
            };
        }

        /// <summary>
        /// Takes the twelve corner pixels out of g's clip, so the drawing that follows rounds the
        /// corners.
        /// </summary>
        private static void ExcludeCorners(Graphics g, int x, int y, int width, int height)
        {
            foreach (Point p in EdgePoints(x, y, width, height))
            {
                g.ExcludeClip(new Rectangle(p.X, p.Y, 1, 1));
            }
        }

        #endregion

        #region Images

        /// <summary>
        /// Draws bitmap at x, y with a constant opacity of alpha out of 255.
        /// </summary>
        public static void DrawAlphaBlend(this Graphics g, Bitmap bitmap, byte alpha, int x, int y)
        {
            ColorMatrix matrix = new ColorMatrix();
            matrix.Matrix33 = alpha / 255f;
            using (ImageAttributes attributes = new ImageAttributes())
            {
                attributes.SetColorMatrix(matrix);
                g.DrawImage(bitmap, new Rectangle(x, y, bitmap.Width, bitmap.Height), 0, 0, bitmap.Width, bitmap.Height, GraphicsUnit.Pixel, attributes);
            }
        }

        /// <summary>
        /// Draws bitmap into x, y, width, height: stretched to fill it, stretched keeping its
        /// proportions and centred (stretch and center), centred at its own size (center), or at
        /// its own size in the top-left corner. Nothing is drawn outside the area.
        /// </summary>
        public static void DrawImage(this Graphics g, Bitmap bitmap, int x, int y, int width, int height, bool center, bool stretch)
        {
            int w = bitmap.Width;
            int h = bitmap.Height;
            if (stretch)
            {
                if (center)
                {
                    float scale = Math.Min(width / (float)w, height / (float)h);
                    w = Convert.ToInt32(w * scale);
                    h = Convert.ToInt32(h * scale);
                }
                else
                {
                    w = width;
                    h = height;
                }
            }
            Rectangle dest = new Rectangle(x, y, w, h);
            if (center)
            {
                dest.X = x + (width - w) / 2;
                dest.Y = y + (height - h) / 2;
            }
            GraphicsState state = g.Save();
            try
            {
                g.IntersectClip(new Rectangle(x, y, width, height));
                g.DrawImage(bitmap, dest, 0, 0, bitmap.Width, bitmap.Height, GraphicsUnit.Pixel);
            }
            finally
            {
                g.Restore(state);
            }
        }

        /// <summary>
        /// Draws the srcRect part of bitmap (as far as the bitmap reaches) into destRect at its own
        /// size: at destRect's top-left corner (Normal) or centred in it (CenterImage). Pixels of
        /// transparentColor are left out, unless it is fully transparent itself.
        /// </summary>
        public static void DrawImage(this Graphics g, Bitmap bitmap, Rectangle destRect, Rectangle srcRect, ImageSizeMode sizeMode, Color transparentColor)
        {
            Rectangle src = Rectangle.Intersect(srcRect, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
            if (src.Width <= 0 || src.Height <= 0)
            {
                return;
            }
            Rectangle dest = new Rectangle(destRect.X, destRect.Y, src.Width, src.Height);
            if (sizeMode == ImageSizeMode.CenterImage)
            {
                dest.X = destRect.X + (destRect.Width - src.Width) / 2;
                dest.Y = destRect.Y + (destRect.Height - src.Height) / 2;
            }
            GraphicsState state = g.Save();
            try
            {
                g.IntersectClip(destRect);
                using (ImageAttributes attributes = new ImageAttributes())
                {
                    if (transparentColor.A != 0)
                    {
                        attributes.SetColorKey(transparentColor, transparentColor);
                    }
                    g.DrawImage(bitmap, dest, src.X, src.Y, src.Width, src.Height, GraphicsUnit.Pixel, attributes);
                }
            }
            finally
            {
                g.Restore(state);
            }
        }

        #endregion
    }
}
