/*
 * Keeps each camera-angle text box and its slider in step in both directions. A handler writes to
 * the other control only when the parsed text and the slider value differ. The change event raised
 * by that write then finds them equal, and the loop stops. The three angle pairs differ in their
 * range rules and clamping.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using static SollaDex.GIS.Source.EnumHelper;

namespace SollaDex.GIS.UI
{
    /// <summary>
    /// RouteSetter.xaml 的交互逻辑
    /// </summary>
    public partial class RouteSetter : UserControl
    {
        public RouteSetter()
        {
            this.InitializeComponent();
        }



        #region 俯仰角

        /// <summary>
        /// If the text box holds something unparseable, moving the slider doesn't update it.
        /// </summary>
        private void sldAroundAngle_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            double d;
            if (!double.TryParse(this.txtAroundAngle.Text, out d))
            {
                return;
            }
            if (d != this.sldAroundAngle.Value)
            {
                // Rounding trace: a slider value of 12.345 writes 12.35. The text handler then
                // sets the slider to 12.35, and the next ValueChanged finds both equal and stops.
                this.txtAroundAngle.Text = sldAroundAngle.Value.ToString("f2");
            }
        }
        /// <summary>
        /// Values strictly inside the range move the slider, and values below or above it are
        /// clamped in both controls. A value exactly at the minimum or maximum matches none of the
        /// branches, so the slider doesn't move.
        /// </summary>
        private void txtAroundAngle_TextChanged(object sender, TextChangedEventArgs e)
        {
            double d;
            if (!Double.TryParse(this.txtAroundAngle.Text, out d))
            {
                return;
            }
            // TextChanged can fire while InitializeComponent is still building controls, before
            // the slider field is assigned.
            if (this.sldAroundAngle == null)
            {
                return;
            }
            if (d != this.sldAroundAngle.Value)
            {
                if (d > this.sldAroundAngle.Minimum && d < this.sldAroundAngle.Maximum)
                {
                    this.sldAroundAngle.Value = d;
                    return;
                }
                if (d < this.sldAroundAngle.Minimum)
                {
                    this.txtAroundAngle.Text = this.sldAroundAngle.Minimum.ToString("f2");
                    this.sldAroundAngle.Value = this.sldAroundAngle.Minimum;
                    return;
                }
                if (d > this.sldAroundAngle.Maximum)
                {
                    this.txtAroundAngle.Text = this.sldAroundAngle.Maximum.ToString("f2");
                    this.sldAroundAngle.Value = this.sldAroundAngle.Maximum;
                }
            }
        }

        #endregion

        #region 倾斜角

        /// <summary>
        /// Same pattern as the pitch pair, but formatted with one decimal.
        /// </summary>
        private void sldGroundAngle_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            double d;
            if (!double.TryParse(this.txtGroundAngle.Text, out d))
            {
                return;
            }
            if (d != this.sldGroundAngle.Value)
            {
                this.txtGroundAngle.Text = sldGroundAngle.Value.ToString("f1");
            }
        }
        /// <summary>
        /// Uses an inclusive range. Out-of-range text stays as typed, and the slider doesn't move.
        /// </summary>
        private void txtGroundAngle_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.sldGroundAngle == null)
            {
                return;
            }
            double num;
            double.TryParse(this.txtGroundAngle.Text, out num);
            if (num != this.sldGroundAngle.Value && num >= this.sldGroundAngle.Minimum && num <= this.sldGroundAngle.Maximum)
            {
                this.sldGroundAngle.Value = num;
            }
        }
        #endregion

        #region 立面角

        /// <summary>
        /// Moves the slider only for values strictly between minimum and maximum. Anything else
        /// stays in the text box with no clamping.
        /// </summary>
        private void txtFacadeAngle_TextChanged(object sender, TextChangedEventArgs e)
        {
            double d;
            if (!Double.TryParse(txtFacadeAngle.Text, out d))
            {
                return;
            }
            if (this.sldFacadeAngle == null)
            {
                return;
            }
            if (d != this.sldFacadeAngle.Value)
            {
                if (d > sldFacadeAngle.Minimum && d < sldFacadeAngle.Maximum)
                    this.sldFacadeAngle.Value = d;
            }
        }

        /// <summary>
        /// Slider-to-text with two decimals, returning early when the text doesn't parse.
        /// </summary>
        private void sldFacadeAngle_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            double d;
            if (!double.TryParse(this.txtFacadeAngle.Text, out d))
            {
                return;
            }
            if (d != this.sldFacadeAngle.Value)
            {
                this.txtFacadeAngle.Text = sldFacadeAngle.Value.ToString("f2");
            }
        }

        #endregion

        #region 航向重叠

        private void txtHeadOverlap_TextChanged(object sender, TextChangedEventArgs e)
        {
            double d;
            if (!Double.TryParse(txtHeadOverlap.Text, out d))
            {
                return;
            }
            if (d < 10)
            {
                d = 10;
            }
            if (d > 90)
            {
                d = 90;
            }
        }
        #endregion

        #region 旁向重叠

        private void txtSideOverlap_TextChanged(object sender, TextChangedEventArgs e)
        {
            double d;
            if (!Double.TryParse(txtSideOverlap.Text, out d))
            {
                return;
            }
            if (d < 10)
            {
                d = 10;
            }
            if (d > 90)
            {
                d = 90;
            }
        }
        #endregion

        #region 绕中心

        private void txtAroundOverlap_TextChanged(object sender, TextChangedEventArgs e)
        {
            double d;
            if (!Double.TryParse(this.txtAroundOverlap.Text, out d))
            {
                return;
            }
            if (d < 10)
            {
                d = 10;
            }
            if (d > 90)
            {
                d = 90;
            }
        }
        #endregion
    }
}
