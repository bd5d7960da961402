using System;
using System.Runtime.InteropServices;
using System.Drawing;

namespace solneVo.Drawing
{


    //the TRIVERTEX structure holds the position
    //and color of a vertex.
    [StructLayout(LayoutKind.Sequential)]
    public struct TRIVERTEX
    {
        /// <summary>
        /// Layout is sequential, so field order and sizes must match the native TRIVERTEX.
        /// </summary>
        public int X;
        public int Y;
        public ushort Red;
        public ushort Green;
        public ushort Blue;
        public ushort Alpha;

        public TRIVERTEX(int x, int y, Color color)
            : this(x, y, (ushort)color.R, (ushort)color.G, (ushort)color.B, (ushort)color.A)
        {
        }

        public TRIVERTEX(int x, int y, ushort red, ushort green, ushort blue, ushort alpha)
        {
            X = x;
            Y = y;
            // Native channels are 16-bit. Shifting puts the 8-bit value in the high byte, so 255
            // becomes 0xFF00. Values above 255 lose bits: 256 << 8 is 0x10000, which truncates to
            // 0.
            Red = (ushort)(red << 8);
            Green = (ushort)(green << 8);
            Blue = (ushort)(blue << 8);
            Alpha = (ushort)(alpha << 8);
        }

    }

    //GRADIENT_RECT structure
    [StructLayout(LayoutKind.Sequential)]
    public struct GRADIENT_RECT
    {
        /// <summary>
        /// Indices into the vertex array passed alongside it, such as 0 and 1 for one rectangle.
        /// </summary>
        public uint UpperLeft;
        public uint LowerRight;
        public GRADIENT_RECT(uint ul, uint lr)
        {
            UpperLeft = ul;
            LowerRight = lr;
        }
    }

    public class ApiGDI
    {
        /// <summary>
        /// Raster operation that copies the source straight to the destination.
        /// </summary>
        public const int SRCCOPY = 0x00CC0020;
        public const int GRADIENT_FILL_RECT_H = 0x00000000;
        public const int GRADIENT_FILL_RECT_V = 0x00000001;

        /// <summary>
        /// coredll.dll is the Windows CE system library; these entry points are loaded from it.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        public static extern bool GradientFill
            (
                IntPtr hdc,
                TRIVERTEX[] pVertex,     //the definition of the rectangle using an array of TRIVERTEX structures
                uint dwNumVertex,	   //the number of vertices in pVertex. (2 for a rectangle)
                GRADIENT_RECT[] pMesh,   //pointer to an array of GRADIENT_RECT structures
                uint dwNumMesh,          //the number of GRADIENT_RECT structures pointed to by pMesh.
                uint dwMode	           //gradient-fill mode, it can be GRADIENT_FILL_RECT_H or GRADIENT_FILL_RECT_V
            );

        [DllImport("coredll.dll", SetLastError = true)]
        public static extern int AlphaBlend
            (IntPtr hdcDest,       //handle to a destination device context
            int xDest,             //x-coordinate of the upper-left corner of the destination rectangle
            int yDest,             //y-coordinate of the upper-left corner of the destination rectangle
            int cxDest,            //width of the destination rectangle
            int cyDest,            //height of the destination rectangle
            IntPtr hdcSrc,         //handle to a source device context
            int xSrc,              //x-coordinate of the source rectangle
            int ySrc,              //y-coordinate of the source rectangle
            int cxSrc,             //width of the source rectangle
            int cySrc,             //height of the source rectangle
            BlendFunction blendFunction     //alpha-blending function
            );


        [DllImport("coredll.dll", SetLastError = true)]
        public static extern int BitBlt
            (IntPtr hdcDest,       //handle to a destination device context
            int nXDest,             //x-coordinate of the upper-left corner of the destination rectangle
            int nYDest,             //y-coordinate of the upper-left corner of the destination rectangle
            int nWidth,            //width of the destination rectangle
            int nHeight,            //height of the destination rectangle
            IntPtr hdcSrc,         //handle to a source device context
            int nXSrc,              //x-coordinate of the source rectangle
            int nYSrc,              //y-coordinate of the source rectangle
            uint dwRop             //raster operation code
            );

        [DllImport("coredll.dll", SetLastError = true)]
        public static extern IntPtr GetDC(IntPtr hwnd);

        [DllImport("coredll.dll", SetLastError = true)]
        public static extern Int32 ReleaseDC(IntPtr hwnd, IntPtr hdc);

        /// <summary>
        /// Colors travel as a COLORREF packed in an int.
        /// </summary>
        [DllImport("CoreDll.dll")]
        public static extern int GetPixel(IntPtr hDC, int x, int y);

        [DllImport("CoreDll.dll")]
        public static extern int SetPixel(IntPtr hDC, int x, int y, int color);


    }

    /// <summary>
    /// Extensions that save and restore the three pixels at each corner of a region.
    /// </summary>
    public static class BitmapEx
    {
        /// <summary>
        /// Returns 12 colours, three per corner: the corner pixel and its neighbours along both
        /// edges. The order is top-left, bottom-left, top-right, bottom-right, and SetEdgeColors
        /// relies on this index order. Pixels outside the bitmap read as Transparent; for example,
        /// width 1 makes srcX+width-2 equal srcX-1.
        /// </summary>
        public static Color[] GetEdgeColors(this Bitmap srcBitmap, int srcX, int srcY, int width, int height)
        {
            try
            {
                return new Color[]
                    {
                            srcBitmap.GetColor(srcX, srcY),
                            srcBitmap.GetColor(srcX, srcY+1),
                            srcBitmap.GetColor(srcX+1, srcY),
                        
                            srcBitmap.GetColor(srcX, srcY+height-1),
                            srcBitmap.GetColor(srcX+1, srcY+height-1),
                            srcBitmap.GetColor(srcX, srcY+height-2),

                            srcBitmap.GetColor(srcX+width-1, srcY),
                            srcBitmap.GetColor(srcX+width-1, srcY+1),
                            srcBitmap.GetColor(srcX+width-2, srcY),

                            srcBitmap.GetColor(srcX+width-1, srcY+height-1),
                            srcBitmap.GetColor(srcX+width-2, srcY+height-1),
                            srcBitmap.GetColor(srcX+width-1, srcY+height-2)
                            };
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public static void SetEdgeColors(this Bitmap srcBitmap, int x, int y, int width, int height, Color[] edgeColors)
        {
            try
            {
                // A null array does nothing. An array of fewer than 12 throws
                // IndexOutOfRangeException, which the catch swallows after the earlier pixels are
                // already written.
                if (edgeColors != null)
                {
                    srcBitmap.SetColor(x, y, edgeColors[0]);
                    srcBitmap.SetColor(x, y + 1, edgeColors[1]);
                    srcBitmap.SetColor(x + 1, y, edgeColors[2]);

                    srcBitmap.SetColor(x, y + height - 1, edgeColors[3]);
                    srcBitmap.SetColor(x + 1, y + height - 1, edgeColors[4]);
                    srcBitmap.SetColor(x, y + height - 2, edgeColors[5]);

                    srcBitmap.SetColor(x + width - 1, y, edgeColors[6]);
                    srcBitmap.SetColor(x + width - 1, y + 1, edgeColors[7]);
                    srcBitmap.SetColor(x + width - 2, y, edgeColors[8]);

                    srcBitmap.SetColor(x + width - 1, y + height - 1, edgeColors[9]);
                    srcBitmap.SetColor(x + width - 2, y + height - 1, edgeColors[10]);
                    srcBitmap.SetColor(x + width - 1, y + height - 2, edgeColors[11]);
                }
            }
            catch { }
        }

        /// <summary>
        /// Bounds guard, because Bitmap.GetPixel throws for coordinates outside the image.
        /// </summary>
        public static Color GetColor(this Bitmap bmp, int x, int y)
        {
            if ((x >= 0) && (y >= 0) && (x < bmp.Width) && (y < bmp.Height))
            {
                return bmp.GetPixel(x, y);
            }
            return Color.Transparent;
        }

        /// <summary>
        /// Coordinates outside the bitmap are skipped without error.
        /// </summary>
        public static void SetColor(this Bitmap bmp, int x, int y, Color color)
        {
            if ((x >= 0) && (y >= 0) && (x < bmp.Width) && (y < bmp.Height))
            {
                bmp.SetPixel(x, y, color);
            }
        }

    }

}
