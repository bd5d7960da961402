/*
 * A label whose face is a gradient held in an fsGradient created on first use. Setting FillType
 * changes the gradient kind and picks a matching text color: the theme back color for a
 * GradientLabel fill and the theme fore color otherwise. The constructor selects GradientLabel,
 * and Dispose releases the face style after the base is disposed.
 */
using System.Drawing;
using System.Windows.Forms;
using solneVo.Drawing;

namespace solneVo.Controls
{
    public class wLabelGrd : wLabel
    {
        public wLabelGrd()
        {
            this.FillType = solneVo.Drawing.FillTypeEnum.GradientLabel;
        }
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (faceStyleInterface != null)
            { faceStyleInterface.Dispose(); faceStyleInterface = null; }
        }
        protected fsGradient FaceStyleInterface
        {
            get
            {
                if (faceStyleInterface == null)
                    faceStyleInterface = new fsGradient() { GradientType = FillTypeEnum.GradientWheel, GradientFillDirection = FillDirection.TopToBottom };
                return (fsGradient)faceStyleInterface;
            }
        }
        public solneVo.Drawing.FillTypeEnum FillType
        {
            get
            {
                return FaceStyleInterface.GradientType;
            }
            set
            {
                FaceStyleInterface.GradientType = value;
                ForeColor = value == FillTypeEnum.GradientLabel ?
                    solneVo.Drawing.ColorTranslator.BackColor :
                    solneVo.Drawing.ColorTranslator.ForeColor;
            }
        }
    }
}
