/*
 * Bundles a bounding rectangle's four corners with its centre point.
 */
using System.Collections.Generic;

namespace RoutePlanningLib
{
    public class OutRect
    {
        public List<PointLatLngEx> Rect;
        public PointLatLngEx Center;
    }
}
