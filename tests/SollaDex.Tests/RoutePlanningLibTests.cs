/*
 * Checks RouteUtil.CreateRoute on a square and on a house-shaped polygon, asserting that every
 * waypoint stays within the shape. Also checks RouteUtil.GetDistance against the length of one
 * degree of latitude.
 */
using System;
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
            // 0.002° of latitude is about 222 m.
            var square = new List<PointLatLngEx>
            {
                new PointLatLngEx(30.000, 114.000), new PointLatLngEx(30.000, 114.002),
                new PointLatLngEx(30.002, 114.002), new PointLatLngEx(30.002, 114.000)
            };
            var route = RouteUtil.CreateRoute(square, 0, 20);
            // 12 lines 20 m apart across 222 m, each a start and an end.
            Assert.Equal(24, route.Count);
            foreach (var p in route)
            {
                // Each range allows 0.00001° beyond the square's edges.
                Assert.InRange(p.Lat, 29.99999, 30.00201);
                Assert.InRange(p.Lng, 113.99999, 114.00201);
            }
        }

        [Fact]
        public void RouteOverAHouseShapeStaysUnderItsRoof()
        {
            // Walls running north-south and a pointed roof: above the eaves each line is as wide as the roof.
            var house = new List<PointLatLngEx>
            {
                new PointLatLngEx(30.000, 114.000), new PointLatLngEx(30.000, 114.002), new PointLatLngEx(30.001, 114.002),
                new PointLatLngEx(30.002, 114.001), new PointLatLngEx(30.001, 114.000)
            };
            var route = RouteUtil.CreateRoute(house, 0, 20);
            Assert.True(route.Count >= 4);
            foreach (var p in route)
            {
                Assert.InRange(p.Lng, 113.99999, 114.00201);
                // Above the eaves (latitude 30.001), the distance from the ridge longitude 114.001
                // may be at most 30.002 − lat. For example, at 30.0015 the bound is 0.0005 +
                // 0.00001; below the eaves, Math.Min caps it at the wall half-width of 0.001.
                Assert.InRange(Math.Abs(p.Lng - 114.001), 0, Math.Min(0.001, 30.002 - p.Lat) + 0.00001);
            }
        }

        [Fact]
        public void DistanceOfOneDegreeOfLatitude()
        {
            // One degree of latitude is about 111 km.
            Assert.InRange(RouteUtil.GetDistance(30, 114, 31, 114), 110_000, 112_500);
        }
    }
}
