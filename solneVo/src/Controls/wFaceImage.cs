/*
 * Face styles that paint the client area of a control passed to DrawFace. fsGradient fills it with
 * a two-colour gradient based on the control's back colour. fsImage draws part of a bitmap.
 * fsGrdImage owns one of each and draws the gradient, then the image over it. Every style reads
 * the Reverse flag: it swaps the gradient colours and switches the image to its alternate bitmap,
 * and fsGrdImage passes it to both children.
 */
using System.Drawing;
using System.ComponentModel;
using solneVo.Drawing;
using solneVo.Controls;
using ColorTranslator = solneVo.Drawing.ColorTranslator;

namespace solneVo.Controls
{
    /// <summary>
    /// Subclasses implement DrawFace and may read Reverse to change what they draw.
    /// </summary>
    [DesignTimeVisible(false)]
    public abstract class wFaceStyle : Component, IwFaceStyle
    {
        private bool reverse = false;

        public abstract void DrawFace(Graphics g, IwControl wControl);

        public virtual bool Reverse
        {
            get
            {
                return reverse;
            }
            set
            {
                reverse = value;
            }
        }
    }

    [DesignTimeVisible(true)]
    public class fsGradient : wFaceStyle
    {
        private FillDirection gradientFillDirection;
        private FillTypeEnum gradientType;
        private Color cGradientColorTo;

        /// <summary>
        /// Defaults give a top-to-bottom GrandientTwoLines fill ending in the control face colour.
        /// </summary>
        public fsGradient()
        {
            GradientType = FillTypeEnum.GrandientTwoLines;
            GradientColorTo = ColorTranslator.ControlFaceColor;
            GradientFillDirection = FillDirection.TopToBottom;
        }

        public Color GradientColorTo
        {
            get
            {
                return cGradientColorTo;
            }
            set
            {
                cGradientColorTo = value;
            }
        }

        public FillDirection GradientFillDirection
        {
            get
            {
                return gradientFillDirection;
            }
            set
            {
                gradientFillDirection = value;
            }
        }

        public FillTypeEnum GradientType
        {
            get
            {
                return gradientType;
            }
            set
            {
                gradientType = value;
            }
        }

        public override void DrawFace(Graphics g, IwControl wControl)
        {
            try
            {
                // A focused control's back colour goes through BrightColor with 70 before use.
                Color backColor = (wControl.Focused) ? ColorTranslator.BrightColor(wControl.BackColor, 70) : wControl.BackColor;

                if (GradientType == FillTypeEnum.GradientLabel)
                {
                    // This sets the Reverse property itself, so it stays true for later draws even
                    // after GradientType is changed.
                    Reverse = true;
                }

                // Normally the back colour is the first fill colour and GradientColorTo the
                // second. Reverse swaps them.
                Color clCenter = (Reverse) ? GradientColorTo : backColor;
                Color clDownLeft = (!Reverse) ? GradientColorTo : backColor;
                
                GraphicsEx.FillRectangle(g, wControl.ClientRectangle, GradientType, GradientFillDirection, clCenter, clDownLeft, true);
            }
            catch
            {
                throw;
            }
        }
    }

    [DesignTimeVisible(true)]
    public class fsImage : wFaceStyle
    {
        /// <summary>
        /// These are the source part of the bitmap and the target rectangle in control coordinates.
        /// Setting Image resets both.
        /// </summary>
        private Rectangle srcRect = new Rectangle();
        private Rectangle dstRect = new Rectangle();
        private Bitmap image;
        private ImageSizeMode sizeMode;
        private Color transparentColor = Color.Transparent;
        /// <summary>
        /// Drawn instead of Image while Reverse is set, with the same rectangles, which are sized
        /// from Image and not from this bitmap.
        /// </summary>
        private Bitmap alphaBitmap;

        public Rectangle SrcRect
        {
            get
            {
                return srcRect;
            }
            set
            {
                srcRect = value;
            }
        }

        public Rectangle DstRect
        {
            get
            {
                return dstRect;
            }
            set
            {
                dstRect = value;
            }
        }

        public Bitmap Image
        {
            get
            {
                return image;
            }
            set
            {
                try
                {
                    image = value;
                    // A null image keeps the previous rectangles. A bitmap resets both to its full
                    // size at 0,0; for example, a 32x16 bitmap gives 0,0,32,16. Set SrcRect or
                    // DstRect after Image, or they are overwritten.
                    if (image != null)
                    {
                        srcRect.X = 0; srcRect.Y = 0;
                        srcRect.Width = image.Width; srcRect.Height = image.Height;
                        dstRect.X = 0; dstRect.Y = 0;
                        dstRect.Width = srcRect.Width; dstRect.Height = srcRect.Height;
                    }
                }
                catch
                {
                    throw;
                }
            }
        }

        public ImageSizeMode ImageSizeMode
        {
            get
            {
                return sizeMode;
            }
            set
            {
                try
                {
                    sizeMode = value;
                }
                catch
                {
                    throw;
                }
            }
        }

        public Color TransparentColor
        {
            get
            {
                return transparentColor;
            }
            set
            {
                try
                {
                    if (value != transparentColor)
                    {
                        transparentColor = value;
                    }
                }
                catch
                {
                    throw;
                }
            }
        }

        public Bitmap AlphaBitmap
        {
            get
            {
                return alphaBitmap;
            }
            set
            {
                alphaBitmap = value;
            }
        }

        public override void DrawFace(Graphics g, IwControl wControl)
        {
            try
            {
                // When Reverse is set, AlphaBitmap is drawn instead of Image. A null bitmap draws
                // nothing. The SrcRect part is drawn at DstRect, or centred in the control.
                Bitmap bitmap = Reverse ? AlphaBitmap : image;

                if (bitmap != null)
                {
                    GraphicsEx.DrawImage(g, bitmap, sizeMode == ImageSizeMode.CenterImage ? wControl.ClientRectangle : dstRect, srcRect, sizeMode, transparentColor);
                }
            }
            catch
            {
                throw;

            }
        }

    }

    /// <summary>
    /// Layers an image over a gradient by delegating to two child styles that it creates in its
    /// constructor and disposes.
    /// </summary>
    [DesignTimeVisible(true)]
    public class fsGrdImage : wFaceStyle
    {
        private fsGradient gradientStyle;
        private fsImage imageStyle;

        public fsGrdImage()
        {
            wfsGradient = new fsGradient();
            wfsGradient.GradientFillDirection = FillDirection.TopToBottom;
            wfsGradient.GradientType = FillTypeEnum.GrandientTwoLines;
            wfsImage = new fsImage();
        }

        /// <summary>
        /// The children are set to null, so the style must not be drawn, or have Reverse read or
        /// set, after disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (wfsGradient != null)
            {
                wfsGradient.Dispose();
                wfsGradient = null;
            }

            if (wfsImage != null)
            {
                wfsImage.Dispose();
                wfsImage = null;
            }
        }

        /// <summary>
        /// A replacement child does not get the current Reverse value until Reverse is set again.
        /// </summary>
        public fsGradient wfsGradient
        {
            get
            {
                return gradientStyle;
            }
            set
            {
                gradientStyle = value;
            }
        }

        public fsImage wfsImage
        {
            get
            {
                return imageStyle;
            }
            set
            {

                imageStyle = value;
            }
        }


        /// <summary>
        /// The flag lives in the children. Reads come from the image style, and writes go to both,
        /// so the bitmap switch and the colour swap happen together.
        /// </summary>
        public override bool Reverse
        {
            get
            {
                return wfsImage.Reverse;
            }
            set
            {
                wfsImage.Reverse = value;
                wfsGradient.Reverse = value;
            }
        }

        public override void DrawFace(Graphics g, IwControl wControl)
        {
            try
            {
                // The gradient is drawn first so the image is painted over it.
                wfsGradient.DrawFace(g, wControl);
                wfsImage.DrawFace(g, wControl);
            }
            catch
            {
                throw;
            }
        }
    }
}
