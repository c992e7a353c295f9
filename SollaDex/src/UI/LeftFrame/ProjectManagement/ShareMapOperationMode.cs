namespace SollaDex.UI.LeftFrame.ProjectManagement
{
    /// <summary>
    /// What a click on the project map does; ProjectMapControl.StartOperation takes the int.
    /// </summary>
    public enum ShareMapOperationMode
    {
        DragMap = 0,
        Select = 1,
        DrawLine = 2,
        DrawPolygon = 3,
        AddMarker = 4
    }
}
