namespace SollaDex.Flight
{
    /// <summary>
    /// How photos are paired with POS records (Config.xml Flight/GenerateMethod, as its number).
    /// </summary>
    public enum FlightGenerateMethod
    {
        IntelligentAnalysis = 0,
        NegativeSequence = 1,
        PositiveSequence = 2
    }
}
