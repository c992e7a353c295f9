/*
 * Copies a Device.DewarpInfo's sensor size, focal length, image dimensions, principal point and
 * distortion coefficients into the control's text boxes.
 */
using System.Windows.Controls;

namespace SollaDex.UI.Control
{
    /// <summary>
    /// DewarpInfoControl 的交互逻辑
    /// </summary>
    public partial class DewarpInfoControl : UserControl
    {
        public DewarpInfoControl()
        {
            InitializeComponent();
        }

        public void Set(Device.DewarpInfo dewarp, bool showDefault = false)
        {
            // When showDefault is false and HasRead is false, nothing is written, so the boxes
            // keep whatever they showed before.
            if (!showDefault && !dewarp.HasRead)
                return;

            // Both sizes get an "mm" suffix; every value uses the default ToString of the current
            // culture.
            txtSize.Text = dewarp.SensorSize.ToString() + "mm";
            txtFocalLength.Text = dewarp.FocalLength.ToString() + "mm";
            txtWidth.Text = dewarp.ImageDimensions.Width.ToString();
            txtHeight.Text = dewarp.ImageDimensions.Height.ToString();
            txtX.Text = dewarp.PrincipalPoint.X.ToString();
            txtY.Text = dewarp.PrincipalPoint.Y.ToString();

            txtK1.Text = dewarp.Distortion.K1.ToString();
            txtK2.Text = dewarp.Distortion.K2.ToString();
            txtK3.Text = dewarp.Distortion.K3.ToString();
            txtP1.Text = dewarp.Distortion.P1.ToString();
            txtP2.Text = dewarp.Distortion.P2.ToString();

        }
    }
}
