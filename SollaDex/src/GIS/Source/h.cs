namespace SollaDex.GIS.Source
{
    /// <summary>One value as a JSON object ({"id":…}), the form the survey map page reads in id lists.</summary>
    public class h<T>
    {
        public h(T value)
        {
            id = value;
        }

        public T id { get; set; }
    }
}
