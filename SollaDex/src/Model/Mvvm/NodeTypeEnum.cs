namespace SollaDex.Model.Mvvm
{
    /// <summary>
    /// Kind of a node in the survey-area tree.
    /// </summary>
    public enum NodeTypeEnum
    {
        Root1,
        Root2,
        SubNode1,
        SubNode2,
        FlightAreaPolygon,
        FlightAreaPolyline,
        FlightAreaPolygonFinished,
        FlightAreaPolylineFinish,
        ControlPoint
    }
}
