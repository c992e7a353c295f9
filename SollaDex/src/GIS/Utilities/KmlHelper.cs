/*
 * Converts the layer tree shown in a WPF TreeView into a KML document, either saved to a file or
 * returned as text. GetKml walks the tree's top-level nodes and creates one numbered folder for
 * each. AddChildElem then descends recursively through each node's children, matches every checked
 * leaf to its LayerManager by TreeViewNode reference, and turns that layer into a point, line or
 * polygon placemark. ExportKMLFile and GetKmlStr both build through GetKml and then wrap the
 * result with KmlFile.Create. ExportKMLFile and GetKml turn any exception into a false or null
 * result, and AddChildElem logs failures for each child to the console and moves on.
 */
using SharpKml.Base;
using SharpKml.Dom;
using SharpKml.Engine;
using SollaDex.GIS.Source;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;

namespace SollaDex.GIS.Utilities
{
    public class KmlHelper
    {
        public KmlHelper()
        {

        }

        /// <summary>
        /// Builds the KML for the tree and writes it to fullfilename. Returns true once Save
        /// completes and false on any exception while building or saving, so the caller gets no
        /// error detail.
        /// </summary>
        public bool ExportKMLFile(TreeView tree, List<LayerManager> layers, string fullfilename)
        {
            try
            {
                Kml kml = GetKml(tree, layers);
                KmlFile kmlfile = KmlFile.Create(kml, false);
                // FileMode.Create overwrites an existing file. Returning inside the using block
                // still disposes the stream after Save.
                using (var stream = new FileStream(fullfilename, FileMode.Create))
                {
                    kmlfile.Save(stream);
                    return true;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
        }



        /// <summary>
        /// Each item of tree.ItemsSource must be a TreeViewNode, since the foreach casts it. Each
        /// becomes one folder named after the node, with ids layer1, layer2 and so on in
        /// enumeration order. Layers found at any depth beneath a node go directly into its folder,
        /// without nested subfolders. Returns null if anything throws.
        /// </summary>
        private Kml GetKml(TreeView tree, List<LayerManager> layers)
        {
            try
            {                
                //创建kml
                Kml kml = new Kml();
                // Registers the gx extension namespace prefix on the root element so the
                // serialized document declares it.
                kml.AddNamespacePrefix("gx", "http://www.google.com/kml/ext/2.2");

                //创建Doc
                Document document = new Document();
                int i = 1;
                foreach (TreeViewNode node1 in tree.ItemsSource)
                {
                    //图层名单独放在个文件夹里
                    Folder folder = new Folder();
                    folder.Id = "layer"+i.ToString();
                    folder.Name = node1.NodeName;

                    //将节点下的所有图层添加到文件夹
                    AddChildElem(folder, layers, node1);

                    //将文件夹添加到Doc里
                    document.AddFeature(folder);
                    i++;
                }
                kml.Feature = document;                
                return kml;


            }
            catch (Exception ex)
            {
                return null;
            }
        }
      
        /// <summary>
        /// GetKml runs outside the try, so only the wrapping and serializing are guarded. If
        /// KmlFile.Create or its ToString fails, the text falls back to the Kml element's own
        /// ToString.
        /// </summary>
        public string GetKmlStr(TreeView tree, List<LayerManager> layers)
        {
            Kml kml = GetKml(tree, layers);

            try
            {
                KmlFile kmlfile = KmlFile.Create(kml, false);


                return kmlfile.ToString();
            }
            catch (Exception ex)
            {

                return kml.ToString();
            }
        }


        public void ImportKML()
        {

        }
        /// <summary>
        /// 给文件夹添加图层
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="layers"></param>
        /// <param name="tvn"></param>
        private void AddChildElem(Folder folder, List<LayerManager> layers, TreeViewNode tvn)
        {
            // Depth-first walk: a child that has children of its own is only traversed, and only
            // leaf nodes are exported. Every exported layer therefore lands in the top-level
            // folder passed in, in tree order.
            foreach (var child in tvn.ChildNode)
            {
                // The try wraps each child separately. An exception for one layer, such as a point
                // layer whose gMapMarkers is empty so that index 0 throws, is written to the
                // console, and the remaining siblings are still exported.
                try
                {
                    if (child.ChildNode.Count > 0)
                    {
                        //如果树节点存在子节点，就进一步遍历，只有最下级的节点才能添加图层
                        AddChildElem(folder, layers, child);
                    }
                    else if (child != null)
                    {
                        //当树节点没有子节点，并且该节点是启用状态的
                        if (child.IsChecked != false)
                        {
                            //查询该树节点对应的图层
                            LayerManager layer = layers.Where(o => o.TreeViewNode == child).FirstOrDefault();
                            // A leaf is skipped when no layer holds this exact node reference.
                            // When several layers share the node, FirstOrDefault takes the first
                            // in list order.
                            if (layer == null) continue;

                            //图层类型
                            switch (layer.shapeLayer)
                            {
                                case EnumHelper.ShapeLayer.Point:
                                    // Only the first marker's position becomes the point. The
                                    // layer's Id and Name carry over to every placemark kind.
                                    Placemark placemark = new Placemark();
                                    placemark.Id = layer.Id;
                                    placemark.Name = layer.Name;
                                    placemark.Geometry = new SharpKml.Dom.Point { Coordinate = new SharpKml.Base.Vector(layer.gMapMarkers[0].Position.Lat, layer.gMapMarkers[0].Position.Lng) };

                                    folder.AddFeature(placemark);
                                    break;
                                case EnumHelper.ShapeLayer.Line:
                                    placemark = new Placemark();
                                    placemark.Id = layer.Id;
                                    placemark.Name = layer.Name;

                                    CoordinateCollection coorLine = new CoordinateCollection();
                                    // Only markers whose runtime type is exactly GMapMarker are
                                    // taken, so instances of any subclass are left out. Vertices
                                    // keep the marker list order.
                                    foreach (var item in layer.gMapMarkers.Where(g => g.GetType() == typeof(GMap.NET.WindowsPresentation.GMapMarker)))
                                    {
                                        if (item != null)
                                        {
                                            Vector point = new Vector(item.Position.Lat, item.Position.Lng);
                                            coorLine.Add(point);
                                        }
                                    }
                                    placemark.Geometry = new LineString { Coordinates = coorLine };

                                    folder.AddFeature(placemark);
                                    break;
                                case EnumHelper.ShapeLayer.Polygon:
                                    placemark = new Placemark();
                                    placemark.Id = layer.Id;
                                    placemark.Name = layer.Name;

                                    // vectorEnd copies the first accepted vertex and is appended
                                    // after the loop so the LinearRing closes on its start. For
                                    // example, markers A, B, C give A, B, C, A. With no matching
                                    // markers the ring stays empty.
                                    Vector vectorEnd = null;
                                    CoordinateCollection coor = new CoordinateCollection();
                                    foreach (var item in layer.gMapMarkers.Where(g => g.GetType() == typeof(GMap.NET.WindowsPresentation.GMapMarker)))
                                    {
                                        if (item != null)
                                        {
                                            Vector point = new Vector(item.Position.Lat, item.Position.Lng);
                                            coor.Add(point);
                                            if (vectorEnd == null)
                                                vectorEnd = new Vector(item.Position.Lat, item.Position.Lng);
                                        }
                                    }

                                    if (vectorEnd != null)
                                    {
                                        coor.Add(vectorEnd);
                                    }
                                    placemark.Geometry = new SharpKml.Dom.Polygon
                                    {
                                        OuterBoundary = new OuterBoundary()
                                        {
                                            LinearRing = new LinearRing()
                                            {
                                                Coordinates = coor
                                            }
                                        }
                                    };

                                    folder.AddFeature(placemark);
                                    break;
                                // Shape layer kinds other than point, line and polygon produce no
                                // placemark.
                                default:
                                    break;
                            }
                        }
                    }
                }
                catch (Exception ex) { Console.WriteLine(ex.Message); }
            }
        }

    }
}
