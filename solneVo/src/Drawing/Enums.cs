/*
 * Declares the drawing enumerations that choose fills, gradient directions, borders, image
 * placement and the eight directions of a drag. It also declares the BLENDFUNCTION layout passed
 * to AlphaBlend. Enum members take their values from their order, so inserting one shifts every
 * value after it.
 */
using System.Runtime.InteropServices;

namespace solneVo.Drawing
{
    public enum FillTypeEnum
    {
        Solid,
        Gradient,
        GradientLabel,
        GrandientTwoLines,
        GradientWheel,
        Radial,
        Glass
    }

    public enum FillDirection
    {
        TopToBottom,
        LeftToRight,
        Horizontal,
        Top
    }

    public enum BorderMode
    {
        None,
        FixedSingle,
        Fixed3D
    }

    public enum ImageSizeMode
    {
        Normal,
        CenterImage
    }

    /// <summary>
    /// The directions run clockwise from Up in 45-degree steps.
    /// </summary>
    public enum Direction
    {
        Up,
        UpRight,
        Right,
        DownRight,
        Down,
        DownLeft,
        Left,
        UpLeft
    }

    /// <summary>The BLENDFUNCTION structure of AlphaBlend.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BlendFunction
    {
        /// <summary>
        /// The four bytes keep BLENDFUNCTION's native order.
        /// </summary>
        public byte BlendOp;
        public byte BlendFlags;
        public byte SourceConstantAlpha;
        public byte AlphaFormat;
    }
}
