/*
 * Exercises the GIS side of the app: RouteUtil route generation for each route type, KmlHelper's
 * private folder builder writing drawn layers to KML, ShareMapTaskManager's per-project
 * survey-task folder, and the layer tree with its LayerManager list. Field gives a small
 * four-corner polygon, and Length sums RouteHelper.GetDistance over consecutive waypoints, so
 * route tests can check that a length is plausible without pinning exact coordinates. The KML test
 * writes into a folder from TestData.NewFolder. The task test works in the per-user
 * LocalApplicationData folder and deletes its folder in a finally block so a failed assertion does
 * not leave it behind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using GMap.NET;
using GMap.NET.WindowsPresentation;
using Newtonsoft.Json;
using RoutePlanningLib;
using SharpKml.Dom;
using SharpKml.Engine;
using SollaDex.GIS.Source;
using SollaDex.GIS.Utilities;
using SollaDex.Helper;
using SollaDex.ViewModel;
using static SollaDex.GIS.Source.EnumHelper;
using Xunit;

namespace SollaDex.Tests
{
    public class GisTests
    {
        // A made-up field near Shenzhen, about 400 m across.
        static List<PointLatLngEx> Field() => new List<PointLatLngEx>
        {
            new PointLatLngEx(22.5363, 113.9876), new PointLatLngEx(22.5340, 113.9836),
            new PointLatLngEx(22.5307, 113.9875), new PointLatLngEx(22.5340, 113.9905)
        };

        /// <summary>
        /// Adds the leg between each pair of neighbouring points; the loop starts at 1, so an empty
        /// or one-point route has length 0.
        /// </summary>
        static double Length(List<PointLatLngEx> route)
        {
            double d = 0;
            for (int i = 1; i < route.Count; i++)
                d += RouteHelper.GetDistance(route[i - 1], route[i]);
            return d;
        }

        /// <summary>Each route type as RouteHelper.DrawRouteToH5 builds it, in the order NewTaskWindow lists them.</summary>
        [Fact]
        public void EachRouteTypeGivesARouteOverTheField()
        {
            // Pins the enum's declaration order to the three display names, so reordering
            // RouteType or changing TypeToString breaks this check.
            Assert.Equal(new[] { "仿地航线", "立面航线", "环绕航线" },
                Enum.GetValues(typeof(RouteType)).Cast<RouteType>().Select(t => t.TypeToString()));

            var ground = RouteUtil.CreateRoute(Field(), 30f, 20f, 0, 3);
            // Waypoints come as a start and an end for each line, so the count must be even, and
            // at least 4 means at least two lines.
            Assert.True(ground.Count >= 4 && ground.Count % 2 == 0);
            // The field's corners span latitude 22.5307 to 22.5363 and longitude 113.9836 to
            // 113.9905; the ranges pad that box slightly.
            Assert.All(ground, p => Assert.InRange(p.Lat, 22.5300, 22.5370));
            Assert.All(ground, p => Assert.InRange(p.Lng, 113.9830, 113.9910));

            var sweep = RouteUtil.CreateRoute(Field(), 0f, 50f, 0, 3);
            var segments = new List<double[][]>();
            // Steps by 2 and reads i + 1, which relies on the even point count checked for routes
            // of this kind; each pair becomes one [[lat, lng], [lat, lng]] segment.
            for (int i = 0; i < sweep.Count; i += 2)
                segments.Add(new[] { new[] { sweep[i].Lat, sweep[i].Lng }, new[] { sweep[i + 1].Lat, sweep[i + 1].Lng } });
            var around = RouteUtil.getCircleIntersectionCoordinate(segments, 40, RouteUtil.getAngle(4), 4, 30);
            Assert.NotEmpty(around);
            // The orbit points must come in complete groups of five.
            Assert.Equal(0, around.Count % 5);

            var facade = RouteUtil.CaculFacadeRoute(Field(), 100, 1, 12.79, 70);
            Assert.NotNull(facade);
            Assert.NotEmpty(facade);

            // The field's sweeps run back and forth across ~400 m, so each route is kilometres long.
            Assert.All(new[] { ground, around, facade }, r => Assert.InRange(Length(r), 1000, 100000));
        }

        /// <summary>Drawn layers through KmlHelper's folder filling, saved as KML and read back. (GMapRoute and
        /// GMapPolygon, whose CreatePath names WPF types, do not load under Mono; the vertices are plain markers.)</summary>
        [Fact]
        public void DrawnLayersWrittenAsKmlReadBack()
        {
            var root = new TreeViewNode().InitRoot()[0];
            var layers = new List<LayerManager>();
            GMapMarker Vertex(double lat, double lng) => new GMapMarker(new PointLatLng(lat, lng));
            // The constructor's result is discarded: the test relies on each LayerManager adding
            // itself to the list passed in, which is what the folder builder reads.
            new LayerManager(layers, new List<GMapMarker> { Vertex(22.53, 113.98) }, new TreeViewNode(root, "Point0", level.LevelChild, true), ShapeLayer.Point);
            var line = new List<GMapMarker> { Vertex(22.53, 113.98), Vertex(22.54, 113.99) };
            new LayerManager(layers, line, new TreeViewNode(root, "Line0", level.LevelChild, true), ShapeLayer.Line);
            var polygon = new List<GMapMarker> { Vertex(22.53, 113.98), Vertex(22.54, 113.99), Vertex(22.52, 113.99) };
            new LayerManager(layers, polygon, new TreeViewNode(root, "Polygon0", level.LevelChild, true), ShapeLayer.Polygon);
            // This layer's node is built with false, and the name check below expects only three
            // placemarks, so this layer must be left out of the KML.
            new LayerManager(layers, new List<GMapMarker> { Vertex(1, 1) }, new TreeViewNode(root, "Hidden", level.LevelChild, false), ShapeLayer.Point);

            var folder = new Folder { Id = "layer1", Name = root.NodeName };
            // AddChildElem is a non-public instance method reached by reflection. Renaming it or
            // changing its parameters makes GetMethod return null and the test fail at Invoke.
            typeof(KmlHelper).GetMethod("AddChildElem", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(new KmlHelper(), new object[] { folder, layers, root });
            var document = new Document();
            document.AddFeature(folder);
            var file = Path.Combine(TestData.NewFolder(), "layers.kml");
            using (var stream = new FileStream(file, FileMode.Create))
                KmlFile.Create(new Kml { Feature = document }, false).Save(stream);

            // The standard KML 2.2 namespace; element lookups below need it, or Descendants finds
            // nothing.
            XNamespace ns = "http://www.opengis.net/kml/2.2";
            var marks = XDocument.Load(file).Descendants(ns + "Placemark").ToList();
            Assert.Equal(new[] { "Point0", "Line0", "Polygon0" }, marks.Select(m => (string)m.Element(ns + "name")));
            // KML writes longitude before latitude, so the vertex (22.53, 113.98) comes back as
            // "113.98,22.53", with no altitude.
            Assert.Equal("113.98,22.53", marks[0].Descendants(ns + "coordinates").Single().Value.Trim());
            // The line keeps both of its vertices as two whitespace-separated coordinate tuples.
            Assert.Equal(2, marks[1].Descendants(ns + "coordinates").Single().Value.Split(new[] { ' ', '\n' }, StringSplitOptions.RemoveEmptyEntries).Length);
            var ring = marks[2].Descendants(ns + "coordinates").Single().Value.Split(new[] { ' ', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            // The polygon ring is closed by repeating its first vertex: 3 vertices give 4 tuples,
            // and the first equals the last.
            Assert.Equal(4, ring.Length);
            Assert.Equal(ring.First(), ring.Last());
        }

        /// <summary>A project's survey task: the folder made, its data.json read back, the folder removed.</summary>
        [Fact]
        public void SurveyTaskKeptAndReloadedThroughTheTaskManager()
        {
            // A random id of at least 1,000,000 makes a clash with a real project's task folder
            // unlikely.
            int projectId = new Random().Next(1_000_000, int.MaxValue);
            ShareMapTaskManager.CreateTask(projectId);
            // The folder CreateTask is expected to make for this id.
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SDM", "Task", projectId.ToString());
            try
            {
                Assert.True(Directory.Exists(folder));
                // A freshly created folder has no data.json yet, and GetSurveyTask returns null
                // for it.
                Assert.Null(ShareMapTaskManager.GetSurveyTask(projectId));
                var task = new SurveyTask
                {
                    Tasks = new List<SurveyRegion>
                    {
                        new SurveyRegion
                        {
                            Id = "r1", Name = "新建图层1",
                            PlanPolygons = new List<SurveyPolygon>
                            {
                                new SurveyPolygon { Id = "p1", Name = "Block1", TotalArea = 2.5, Points = Field().Select(p => new PointLatLng(p.Lat, p.Lng)).ToList() }
                            }
                        }
                    }
                };
                // The test writes data.json itself, so this round trip checks only the reading
                // side of the manager.
                File.WriteAllText(Path.Combine(folder, "data.json"), JsonConvert.SerializeObject(task));

                var read = ShareMapTaskManager.GetSurveyTask(projectId);
                var region = Assert.Single(read.Tasks);
                Assert.Equal("新建图层1", region.Name);
                Assert.Equal(Field().Select(p => new PointLatLng(p.Lat, p.Lng)), region.PlanPolygons.Single().Points);
                // PlanPolylines was never set, and it comes back null after the JSON round trip
                // rather than as an empty list.
                Assert.Null(region.PlanPolylines);

                // Calling CreateTask again on an existing id leaves the folder empty, so the
                // data.json written above is gone.
                ShareMapTaskManager.CreateTask(projectId);
                Assert.Empty(Directory.GetFiles(folder));
            }
            finally
            {
                ShareMapTaskManager.DeleteTask(projectId);
            }
            // Checked after finally so that it covers DeleteTask itself.
            Assert.False(Directory.Exists(folder));
        }

        /// <summary>Layer managers join and leave the list they are given; shapes hang under layers in the tree.</summary>
        [Fact]
        public void LayerTreeAndManagersFollowAddAndDelete()
        {
            var root = new TreeViewNode().InitRoot()[0];
            var layer = new TreeViewNode(root, TreeViewNode.newLayerName, level.LevelParent, -1);
            // Children are appended in construction order, which the ChildNode check below relies
            // on.
            var a = new TreeViewNode(layer, "Polygon0", level.LevelChild, true, IconType.Plygion, -1) { NodeMarkString = "a" };
            var route = new TreeViewNode(layer, "Route0", level.LevelChild, true, IconType.Route, 1);
            var b = new TreeViewNode(layer, "Polygon1", level.LevelChild, true, IconType.Plygion, -1) { NodeMarkString = "b" };
            Assert.Equal(new[] { a, route, b }, layer.ChildNode);

            var managers = new List<LayerManager>();
            var m = new LayerManager(managers, new List<GMapMarker>(), a, ShapeLayer.Polygon);
            // The manager's Id is taken from its node's name.
            Assert.Equal("Polygon0", m.Id);
            // Delete reports success and takes the manager out of the list it joined.
            Assert.True(m.Delete());
            Assert.Empty(managers);

            // The clone gets its own children whose Parent is the copy, and NodeMarkString is not
            // carried over.
            var copy = (TreeViewNode)new TreeViewNode().CloneNode(layer);
            Assert.Equal(3, copy.ChildNode.Count);
            Assert.All(copy.ChildNode, c => Assert.Same(copy, c.Parent));
            Assert.All(copy.ChildNode, c => Assert.Null(c.NodeMarkString));

            // Renaming to a name a sibling already has is refused.
            Assert.False(route.Rename("Polygon1"));
            // DeleteNode must remove the node from its parent's ChildNode, or this loop never
            // ends.
            while (layer.ChildNode.Count != 0)
                layer.ChildNode.First().DeleteNode();
            // Emptying the original leaves the clone's three children in place, so the two do not
            // share a child list.
            Assert.Equal(3, copy.ChildNode.Count);
        }
    }
}
