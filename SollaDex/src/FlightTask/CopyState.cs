namespace SollaDex.FlightTask
{
    /// <summary>
    /// A copy task's state, stored as its number in se5.db: 1, 2, 3 and 101 are unfinished (the
    /// task can be resumed), 102 is abandoned.
    /// </summary>
    public enum CopyState
    {
        Ready = 0,
        Copying = 1,
        Exception = 2,
        GenExcel = 3,
        Finished = 100,
        Abort = 101,
        Abandoned = 102
    }
}
