/*
 * Plain data classes that match the JSON layout of a task's data.json. A SurveyTask holds regions.
 * Each region holds control point lists and polyline and polygon lists. All properties have public
 * getters and setters, so Json.NET can fill them; any list missing from the JSON stays null.
 */
using System;
using System.Collections.Generic;
using GMap.NET;

namespace SollaDex.GIS.Source
{
    public class SurveyTask
    {
        public List<SurveyRegion> Tasks { get; set; }
    }

    public class SurveyRegion
    {
        public String Id { get; set; }
        public String Name { get; set; }
        /// <summary>
        /// The Preset and Hasset lists have the same element type, so they differ only in the JSON
        /// property they are read from.
        /// </summary>
        public List<SurveyControlPoint> PresetControlPoints { get; set; }
        public List<SurveyControlPoint> HassetControlPoints { get; set; }
        public List<SurveyPolyline> PlanPolylines { get; set; }
        public List<SurveyPolyline> ActualPolylines { get; set; }
        public List<SurveyPolygon> PlanPolygons { get; set; }
        public List<SurveyPolygon> ActualPolygons { get; set; }
    }

    public class SurveyControlPoint
    {
        public String Id { get; set; }
        public String Name { get; set; }
        public PointLatLng Point { get; set; }
    }

    public class SurveyPolyline
    {
        public String Id { get; set; }
        public String Name { get; set; }
        public List<PointLatLng> Points { get; set; }
    }

    public class SurveyPolygon
    {
        public String Id { get; set; }
        public String Name { get; set; }
        public DateTime Time { get; set; }
        public String DeviceSn { get; set; }
        public String User { get; set; }
        public List<PointLatLng> Points { get; set; }
        /// <summary>
        /// TotalArea is taken as stored in the JSON; nothing here recomputes it from Points.
        /// </summary>
        public double TotalArea { get; set; }
    }
}
