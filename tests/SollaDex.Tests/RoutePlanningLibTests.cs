using System.Collections.Generic;
using RoutePlanningLib;
using Xunit;

namespace SollaDex.Tests
{
    public class RoutePlanningLibTests
    {
        [Fact]
        public void RouteOverASquareStaysInsideIt()
        {
            var square = new List<PointLatLngEx>
            {
                new PointLatLngEx(30.000, 114.000), new PointLatLngEx(30.000, 114.002),
                new PointLatLngEx(30.002, 114.002), new PointLatLngEx(30.002, 114.000)
            };
            var route = RouteUtil.CreateRoute(square, 0, 20);
            Assert.True(route.Count >= 4);
            foreach (var p in route)
            {
                Assert.InRange(p.Lat, 29.99999, 30.00201);
                Assert.InRange(p.Lng, 113.99999, 114.00201);
            }
        }

        [Fact]
        public void DistanceOfOneDegreeOfLatitude()
        {
            Assert.InRange(RouteUtil.GetDistance(30, 114, 31, 114), 110_000, 112_500);
        }
    }
}
