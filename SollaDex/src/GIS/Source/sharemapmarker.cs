/*
 * A map marker whose visual is a NormalMarker. The constructor creates that visual with hit
 * testing off, sets its info text and offsets it from the coordinate. Callers switch its colour
 * with ShowRed or ShowGreen, and its size with SelectedShape or UnselectedShape. CanSelected turns
 * hit testing on the shape on or off. The click handler toggles IsSelected and the size only while
 * CanSelected is true.
 */
using System.Windows.Input;
using GMap.NET;
using GMap.NET.WindowsPresentation;
using SollaDex.GIS.CustomMarkers;

namespace SollaDex.GIS.Source
{
    public class ShareMapMarker : GMapMarker
    {
        private NormalMarker marker;

        private bool canSelected;
        private bool isSelected;
        /// <summary>
        /// The setter throws if Shape has been set to null. It forwards the value to the shape's
        /// IsHitTestVisible, so false also stops mouse events from reaching the shape.
        /// </summary>
        public bool CanSelected
        {
            get { return canSelected; }
            set
            {
                if (this.Shape == null)
                    throw new System.NullReferenceException("Shape is null");

                canSelected = value;
                this.Shape.IsHitTestVisible = value;
            }
        }
        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
        }

        /// <summary>
        /// Hit testing starts off, so the marker ignores the mouse until CanSelected is set to
        /// true.
        /// </summary>
        public ShareMapMarker(PointLatLng point, string info = "") : base(point)
        {
            marker = new NormalMarker();
            marker.IsHitTestVisible = false;
            marker.SetInfo(info);

            this.Shape = marker;
            // Moves the visual 15 pixels left and 20 up from the point's screen position.
            this.Offset = new System.Windows.Point(-15, -20);
        }

        /// <summary>
        /// These four methods return quietly if the inner visual is missing, and they do not change
        /// IsSelected.
        /// </summary>
        public void ShowRed()
        {
            if (marker == null)
                return;
            marker.ShowRedIcon();
        }

        public void ShowGreen()
        {
            if (marker == null)
                return;
            marker.ShowGreenIcon();
        }

        public void SelectedShape()
        {
            if (marker == null)
                return;
            marker.MakeMarkerBigger();
        }

        public void UnselectedShape()
        {
            if (marker == null)
                return;
            marker.MakeMarkerNormal();
        }
        /// <summary>
        /// Each left press flips IsSelected while CanSelected is true: the first press enlarges the
        /// marker and the next restores its normal size.
        /// </summary>
        private void Shape_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if(canSelected)
                {
                    isSelected = !isSelected;
                    if (isSelected)
                    {
                        marker.MakeMarkerBigger();
                    }
                    else
                    {
                        marker.MakeMarkerNormal();
                    }
                }
            }
        }

        public override void Clear()
        {
            base.Clear();
        }
    }
}
