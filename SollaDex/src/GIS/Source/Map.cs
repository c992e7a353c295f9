/*
 * Subclass of the GMap.NET WPF map control that adds no behaviour of its own.
 */
using GMap.NET.WindowsPresentation;
namespace SollaDex.GIS.Source
{
    public class Map : GMapControl
    {
        public Map() : base () { }
    }
}
