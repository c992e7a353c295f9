// Stand-in support: the local folder that takes the place of the cloud services (the MivaLia
// platform, the SollaDex user database and the SMS gateway).
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace SollaDex.MivaLia.API
{
    public static class CloudStore
    {
        public static string Folder { get; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SollaDex", "Cloud");

        internal static readonly object Gate = new object();

        /// <summary>
        /// The list kept in the JSON file at Folder/name, empty when there is none yet.
        /// </summary>
        internal static List<T> Load<T>(string name)
        {
            string path = Path.Combine(Folder, name);
            return File.Exists(path) ? JsonConvert.DeserializeObject<List<T>>(File.ReadAllText(path)) : new List<T>();
        }

        internal static void Save<T>(string name, List<T> list)
        {
            string path = Path.Combine(Folder, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(list, Formatting.Indented));
        }
    }
}
