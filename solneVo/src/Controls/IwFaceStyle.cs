using System;
using System.Drawing;

namespace solneVo.Controls
{
    /// <summary>
    /// A face that a control draws itself with; Reverse swaps its two colours or bitmaps.
    /// </summary>
    public interface IwFaceStyle : IDisposable
    {
        void DrawFace(Graphics g, IwControl wControl);
        bool Reverse { get; set; }
    }
}
