// Stand-in for SharpKml (not served): the KML elements the code builds, written as plain KML 2.2 XML.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using SharpKml.Dom;

namespace SharpKml.Base
{
    /// <summary>
    /// Vector here holds only latitude and longitude, so each coordinate is written as
    /// longitude,latitude with no third value; SharpKml's Vector also carries an optional altitude
    /// that it writes as a third value.
    /// </summary>
    public abstract class Element
    {
        internal static readonly XNamespace Ns = "http://www.opengis.net/kml/2.2";

        internal abstract XElement ToXml();
    }

    public class Vector
    {
        public Vector(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }

        /// <summary>KML order: longitude,latitude.</summary>
        internal string ToKml() => Longitude.ToString("R", CultureInfo.InvariantCulture) + "," + Latitude.ToString("R", CultureInfo.InvariantCulture);
    }
}

namespace SharpKml.Dom
{
    using SharpKml.Base;

    public class Kml : Element
    {
        readonly Dictionary<string, string> prefixes = new Dictionary<string, string>();

        public Feature Feature { get; set; }

        public void AddNamespacePrefix(string prefix, string uri) => prefixes[prefix] = uri;

        internal override XElement ToXml() => new XElement(Ns + "kml",
            prefixes.Select(p => new XAttribute(XNamespace.Xmlns + p.Key, p.Value)), Feature?.ToXml());
    }

    public abstract class Feature : Element
    {
        public string Id { get; set; }
        public string Name { get; set; }

        /// <summary>The element named tag with this feature's id and name, then the given content.</summary>
        internal XElement ToXml(string tag, params object[] content) => new XElement(Ns + tag,
            Id == null ? null : new XAttribute("id", Id), Name == null ? null : new XElement(Ns + "name", Name), content);
    }

    public class Document : Feature
    {
        readonly List<Feature> features = new List<Feature>();

        public void AddFeature(Feature feature) => features.Add(feature);

        internal override XElement ToXml() => ToXml("Document", features.Select(f => f.ToXml()));
    }

    public class Folder : Feature
    {
        readonly List<Feature> features = new List<Feature>();

        public void AddFeature(Feature feature) => features.Add(feature);

        internal override XElement ToXml() => ToXml("Folder", features.Select(f => f.ToXml()));
    }

    public class Placemark : Feature
    {
        public Geometry Geometry { get; set; }

        internal override XElement ToXml() => ToXml("Placemark", Geometry?.ToXml());
    }

    public abstract class Geometry : Element
    {
    }

    public class CoordinateCollection : List<Vector>
    {
        internal XElement ToXml() => new XElement(Element.Ns + "coordinates", string.Join(" ", this.Select(v => v.ToKml())));
    }

    public class Point : Geometry
    {
        public Vector Coordinate { get; set; }

        internal override XElement ToXml() => new XElement(Ns + "Point", new XElement(Ns + "coordinates", Coordinate?.ToKml()));
    }

    public class LineString : Geometry
    {
        public CoordinateCollection Coordinates { get; set; }

        internal override XElement ToXml() => new XElement(Ns + "LineString", Coordinates?.ToXml());
    }

    public class LinearRing : Geometry
    {
        public CoordinateCollection Coordinates { get; set; }

        internal override XElement ToXml() => new XElement(Ns + "LinearRing", Coordinates?.ToXml());
    }

    public class OuterBoundary : Element
    {
        public LinearRing LinearRing { get; set; }

        internal override XElement ToXml() => new XElement(Ns + "outerBoundaryIs", LinearRing?.ToXml());
    }

    public class Polygon : Geometry
    {
        public OuterBoundary OuterBoundary { get; set; }

        internal override XElement ToXml() => new XElement(Ns + "Polygon", OuterBoundary?.ToXml());
    }
}

namespace SharpKml.Engine
{
    using SharpKml.Base;

    public class KmlFile
    {
        readonly XDocument document;

        KmlFile(Element root)
        {
            document = new XDocument(new XDeclaration("1.0", "utf-8", null), root.ToXml());
        }

        /// <summary>duplicates (whether repeated ids are allowed) is not checked here.</summary>
        public static KmlFile Create(Element root, bool duplicates) => new KmlFile(root);

        public void Save(Stream stream)
        {
            using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false), CloseOutput = false }))
                document.Save(writer);
        }

        public override string ToString() => document.Declaration + "\r\n" + document;
    }
}
