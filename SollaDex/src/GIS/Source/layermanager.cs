/*
 * Ties a tree node to the markers drawn for it and to a shape-layer kind. The constructor
 * registers the manager in a list supplied by the caller, and Delete takes it back out. The list
 * is never copied, so both calls change the caller's own collection.
 */
using GMap.NET.WindowsPresentation;
using System;
using System.Collections.Generic;

namespace SollaDex.GIS.Source
{
    public class LayerManager
    {
        public string Id;
        public string Name;
        public List<GMapMarker> gMapMarkers;
        public EnumHelper.ShapeLayer shapeLayer { get; set; }
        public TreeViewNode TreeViewNode;

        /// <summary>
        /// The constructor overwrites this initial list with its argument, which may be null; with
        /// null, neither Add nor Remove ever runs.
        /// </summary>
        private List<LayerManager> Parent { get; set; } = new List<LayerManager>();

        /// <summary>
        /// t must not be null, because its NodeName is read. Id falls back to that name when id is
        /// empty or whitespace.
        /// </summary>
        public LayerManager(List<LayerManager> parent,List<GMapMarker> g, TreeViewNode t,EnumHelper.ShapeLayer s,string id="")
        {
            this.Parent = parent;
            this.gMapMarkers = g;
            this.TreeViewNode = t;
            this.shapeLayer = s;
            this.Name = t.NodeName;
            if (!string.IsNullOrWhiteSpace(id))
            {
                this.Id = id;
            }
            else
            {
                this.Id = this.Name;
            }

            if (Parent != null)
            {
                Parent.Add(this);
            }
        }

        /// <summary>
        /// Returns true only when this entry was found and removed; a null list or any exception
        /// gives false.
        /// </summary>
        public bool Delete()
        {
            bool result = false;
            try
            {
                if (Parent != null)
                {
                    result = Parent.Remove(this);
                }
                return result;
            }
            catch(Exception)
            {
                return false;
            }
        }
    }
}
