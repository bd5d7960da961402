/*
 * Provides screen-scaling figures and bitmap helpers for a device UI. A static constructor reads
 * the desktop's DPI once and stores ratios against 96 DPI, which the scaling methods, ItemHeight
 * and the font helpers then divide by. The Snapshot methods copy pixels into a new Bitmap the
 * caller owns, either from a window or the desktop through the ApiGDI BitBlt wrapper, or from
 * another bitmap. TransformBitmap draws an image onto a filled background of a given size. The two
 * GetPointByStep overloads drive a bouncing pan: the first turns the direction at the edges of an
 * area, and the second moves a point by the step in that direction.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace solneVo.Drawing
{
    public class GDI
    {
        /// <summary>
        /// Ratio of 96 to the screen DPI, so it is 1 at 96 DPI and 0.5 at 192 DPI; dividing a
        /// 96-DPI size by it gives device pixels.
        /// </summary>
        private static float dpikX = 1f;
        private static float dpikY = 1f;
        private static int itemHeight;
        private static bool isSmartPhone;

        /// <summary>
        /// Runs once, before the first use of any member. The desktop DC is taken with a zero
        /// window handle and is given back in the finally block even when the platform check or the
        /// DPI read throws.
        /// </summary>
        static GDI()
        {
            IntPtr hdcDesktop = ApiGDI.GetDC(IntPtr.Zero);
            try
            {
                IsSmartPhone = (solneVo.OS.Platform.IsWindowsMobileStandard);
                using (Graphics graphics = Graphics.FromHdc(hdcDesktop))
                {
                    dpikX = 96f / graphics.DpiX;
                    dpikY = 96f / graphics.DpiY;
                }
                // Must come after both ratios are set, since GetDpiY divides by dpikY; at 192 DPI
                // this gives 32 / 0.5 = 64 pixels.
                itemHeight = GetDpiY(32);
            }
            finally
            {
                ApiGDI.ReleaseDC(IntPtr.Zero, hdcDesktop);
            }
        }

        /// <summary>
        /// The static constructor sets this from the platform check; setting it later changes what
        /// Height returns.
        /// </summary>
        public static bool IsSmartPhone
        {
            get
            {
                return isSmartPhone;
            }
            set
            {
                isSmartPhone = value;
            }
        }

        public static float DpiKX
        {
            get
            {
                return dpikX;
            }
        }
        public static float DpiKY
        {
            get
            {
                return dpikY;
            }
        }

        public static int ItemHeight
        {
            get
            {
                return itemHeight;
            }
        }
        /// <summary>
        /// Turns a 96-DPI pixel count into device pixels by dividing by the ratio. Convert.ToInt32
        /// rounds to the nearest integer rather than truncating, with ties going to the even one;
        /// for example, 32 at 192 DPI gives 64.
        /// </summary>
        public static int GetDpiX(int x)
        {
            return Convert.ToInt32((float)x / dpikX);
        }
        public static int GetDpiY(int y)
        {
            return Convert.ToInt32((float)y / dpikY);
        }

        /// <summary>
        /// Scales like GetDpiX but keeps the fraction and multiplies by a fixed 1.63, so 10 gives
        /// 16.3 at 96 DPI and 32.6 at 192 DPI.
        /// </summary>
        public static float FontDpiX(float x)
        {
            return x / dpikX * 1.63f;
        }
        public static float FontDpiY(float y)
        {
            return y / dpikY * 1.63f;
        }

        /// <summary>
        /// Usable height of the primary screen: on a smartphone it is the whole working area,
        /// otherwise the working area less one menu bar height.
        /// </summary>
        public static int Height
        {
            get
            {
                if (IsSmartPhone)
                {
                    return Screen.PrimaryScreen.WorkingArea.Height;
                }
                else
                {
                    return Screen.PrimaryScreen.WorkingArea.Height - SystemInformation.MenuHeight;
                }
            }
        }

        public static int Width
        {
            get
            {
                return Screen.PrimaryScreen.WorkingArea.Width;
            }
        }


        /// <summary>
        /// Returns a new width-by-height bitmap, owned by the caller, whose uncovered parts show
        /// bgColor. The fill must come before the draw, or it would paint over the image.
        /// </summary>
        public static Bitmap TransformBitmap(Bitmap bmp, int width, int height, Color bgColor, bool center, bool stretch)
        {
            Bitmap bitmap = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                GraphicsEx.FillRectangle(g, 0, 0, width, height, bgColor);
                GraphicsEx.DrawImage(g, bmp, 0, 0, width, height, center, stretch);
            }
            return bitmap;
        }

        /// <summary>
        /// Returns null when the file does not exist. The loaded source is disposed once its pixels
        /// are drawn, so only the new bitmap outlives the call.
        /// </summary>
        public static Bitmap TransformBitmap(string bmpFile, int width, int height, Color bgColor, bool center, bool stretch)
        {
            Bitmap bitmap;
            if (File.Exists(bmpFile))
            {
                using (Bitmap bmp = new Bitmap(bmpFile))
                    bitmap = TransformBitmap(bmp, width, height, bgColor, center, stretch);
            }
            else
            {
                bitmap = null;
            }
            return bitmap;
        }




        /// <summary>
        /// A zero handle gives GetDC the whole-screen DC, so the copy starts at the working area's
        /// own Left and Top rather than at 0,0.
        /// </summary>
        public static Bitmap SnapshotFull()
        {
            return GDI.Snapshot(IntPtr.Zero, Screen.PrimaryScreen.WorkingArea);
        }

        /// <summary>
        /// Reading c.Handle creates the control's window if it does not exist yet. The window's own
        /// DC starts at its client area, so the area is read from 0,0.
        /// </summary>
        public static Bitmap Snapshot(Control c)
        {
            return GDI.Snapshot(c.Handle, c.ClientRectangle);
        }

        /// <summary>
        /// Copies the Bounds part of the window's DC into a new bitmap of Bounds size, placing the
        /// Bounds.Left, Bounds.Top pixel at 0,0 of the bitmap. A zero handle means the whole
        /// screen.
        /// </summary>
        public static Bitmap Snapshot(IntPtr Handle, Rectangle Bounds)
        {
            Bitmap bitmap = null;
            try
            {
                IntPtr hdcSource = ApiGDI.GetDC(Handle);
                bitmap = new Bitmap(Bounds.Width, Bounds.Height);
                // The bitmap is created before this check, so when GetDC fails the caller still
                // gets a blank bitmap of the requested size. ReleaseDC runs only for a DC that was
                // actually obtained.
                if (hdcSource != IntPtr.Zero)
                {
                    try
                    {
                        using (Graphics sourceGraphics = Graphics.FromHdc(hdcSource))
                        using (Graphics destGraphics = Graphics.FromImage(bitmap))
                        {
                            // Each HDC is handed back to its Graphics, which only then holds the copy.
                            IntPtr hdcDest = destGraphics.GetHdc(), hdcSrc = sourceGraphics.GetHdc();
                            ApiGDI.BitBlt(hdcDest, 0, 0, Bounds.Width, Bounds.Height, hdcSrc, Bounds.Left, Bounds.Top, ApiGDI.SRCCOPY);
                            sourceGraphics.ReleaseHdc(hdcSrc);
                            destGraphics.ReleaseHdc(hdcDest);
                        }
                    }
                    finally
                    {
                        ApiGDI.ReleaseDC(Handle, hdcSource);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bitmap;
        }

        /// <summary>
        /// Makes a new bitmap the same size as srcBitmap with its pixels drawn at 0,0, so the
        /// caller can change or dispose the source afterwards.
        /// </summary>
        public static Bitmap Snapshot(Bitmap srcBitmap)
        {
            Bitmap bitmap = null;
            try
            {
                bitmap = new Bitmap(srcBitmap.Width, srcBitmap.Height);
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.DrawImage(srcBitmap, 0, 0);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bitmap;
        }

        /// <summary>
        /// Vrati bitmapu z indikovane casti druhej bitmapy
        /// </summary>
        public static Bitmap GetBitmapRect(Bitmap SourceBitmap, Rectangle Bounds, Color backColor)
        {
            Bitmap bitmap = null;
            try
            {
                // The result is sized to Bounds and receives the source pixels inside Bounds,
                // moved to 0,0. For Bounds 10,20,50,40, the result is 50 by 40 and holds source
                // pixels from 10,20 through 59,59. With a null source, the result is filled with
                // backColor instead.
                bitmap = new Bitmap(Bounds.Width, Bounds.Height);
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    if (SourceBitmap != null)
                    {
                        g.DrawImage(SourceBitmap, 0, 0, Bounds, GraphicsUnit.Pixel);
                    }
                    else
                    {
                        g.Clear(backColor);
                    }
                }
            }
            catch
            {
                throw;
            }
            return bitmap;
        }

        /// <summary>
        /// Vrati dalsi bod v krokoch zadaneho smeru (smer urci sam)
        /// </summary>
        /// <param name="srcSize">Sirka/Vyska cele plochy</param>
        /// <param name="inRect">Sirka/Vyska pohybujucej casti plochy</param>
        /// <param name="direction">Smer v ktorom ma byt zobrazena nasledujuca cast</param>
        /// <param name="step">Pocet pixelov navyse - o kolko sa posunie od aktualneho miesta</param>
        /// <returns>Vrati bod, na ktorom je nova cast plochy</returns>
        public static Point GetPointByStep(Size srcSize, Rectangle inRect, ref Direction direction, int step)
        {
            Point newPoint;
            try
            {
                // Moving happens only when the area exceeds the moving rectangle plus the step in
                // both width and height; otherwise the location and direction come back unchanged.
                // Each case reverses the direction along any axis where one more step would leave
                // the area, then the second overload applies the step. The ref parameter carries
                // the new direction into the caller's next call.
                if (srcSize.Width > (inRect.Size.Width + step) && srcSize.Height > (inRect.Height + step))
                {
                    switch (direction)
                    {
                        case Direction.Up:
                            if (inRect.Y - step < 0)
                            {
                                direction = Direction.Down;
                            }
                            break;
                        case Direction.UpRight:
                            if ((inRect.X + step) > (srcSize.Width - inRect.Width))
                            {
                                direction = Direction.UpLeft;
                            }
                            // The Y check turns only the vertical part, so at a corner both
                            // turn. UpRight at the top-right corner becomes DownLeft.
                            if ((inRect.Y - step) < 0)
                            {
                                direction = direction == Direction.UpLeft ? Direction.DownLeft : Direction.DownRight;
                            }
                            break;
                        case Direction.Right:
                            // The limit is strict. With an area 100 wide, a rectangle 20 wide and
                            // a step of 10, X=70 may move to 80, but X=75 would reach 85, which is
                            // past 80, so the direction turns Left and the point moves to 65.
                            if ((inRect.X + step) > (srcSize.Width - inRect.Width))
                            {
                                direction = Direction.Left;
                            }
                            break;
                        case Direction.DownRight:
                            if ((inRect.X + step) > (srcSize.Width - inRect.Width))
                            {
                                direction = Direction.DownLeft;
                            }
                            if ((inRect.Y + step) > (srcSize.Height - inRect.Height))
                            {
                                direction = direction == Direction.DownLeft ? Direction.UpLeft : Direction.UpRight;
                            }
                            break;
                        case Direction.Down:
                            if ((inRect.Y + step) > (srcSize.Height - inRect.Height))
                            {
                                direction = Direction.Up;
                            }
                            break;
                        case Direction.DownLeft:
                            // Same pattern as UpRight: at the bottom-left corner DownLeft becomes
                            // UpRight, and at the top-left corner UpLeft becomes DownRight.
                            if ((inRect.X - step) < 0)
                            {
                                direction = Direction.DownRight;
                            }
                            if ((inRect.Y + step) > (srcSize.Height - inRect.Height))
                            {
                                direction = direction == Direction.DownRight ? Direction.UpRight : Direction.UpLeft;
                            }
                            break;
                        case Direction.Left:
                            if ((inRect.X - step) < 0)
                            {
                                direction = Direction.Right;
                            }
                            break;
                        case Direction.UpLeft:
                            if ((inRect.X - step) < 0)
                            {
                                direction = Direction.UpRight;
                            }
                            if ((inRect.Y - step) < 0)
                            {
                                direction = direction == Direction.UpRight ? Direction.DownRight : Direction.DownLeft;
                            }
                            break;
                    }

                    newPoint = GetPointByStep(inRect.Location, direction, step);
                }
                else
                {
                    newPoint = inRect.Location;
                }
            }
            catch
            {
                throw;
            }
            return newPoint;
        }

        /// <summary>
        /// Vrati dalsi bod v krokoch zadaneho smeru (smer urci sam)
        /// </summary>
        /// <param name="point">bod, na ktorom sa prave plocha zobrazuje</param>
        /// <param name="direction">Smer v ktorom ma byt zobrazena nasledujuca cast</param>
        /// <param name="step">Pocet pixelov navyse - o kolko sa posunie od aktualneho miesta</param>
        /// <returns>Vrati bod, na ktorom je nova cast plochy</returns>
        public static Point GetPointByStep(Point point, Direction direction, int step)
        {
            // Screen Y grows downward, so Up subtracts from Y. The point is a copy of the caller's
            // value, and a direction that no case matches returns it unmoved. No bounds are
            // checked here, so the result can leave the area unless the first overload turned the
            // direction beforehand.
            Point newPoint;
            try
            {
                switch (direction)
                {
                    case Direction.Up:
                        point.Y -= step;
                        break;
                    case Direction.UpRight:
                        point.Y -= step;
                        point.X += step;
                        break;
                    case Direction.Right:
                        point.X += step;
                        break;
                    case Direction.DownRight:
                        point.Y += step;
                        point.X += step;
                        break;
                    case Direction.Down:
                        point.Y += step;
                        break;
                    case Direction.DownLeft:
                        point.Y += step;
                        point.X -= step;
                        break;
                    case Direction.Left:
                        point.X -= step;
                        break;
                    case Direction.UpLeft:
                        point.Y -= step;
                        point.X -= step;
                        break;
                }

                newPoint = point;
            }
            catch
            {
                throw;
            }
            return newPoint;
        }

    }
}
