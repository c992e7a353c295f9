/*
 * Manages one folder per project under the user's local application data, in SDM\Task\<projectId>.
 * CreateTask gives a project a fresh, empty folder. GetSurveyTask reads that folder's data.json
 * and deserializes it into a SurveyTask. DeleteTask removes the folder and everything in it.
 * Errors from creating and deleting are logged and not rethrown, so callers cannot tell whether
 * those calls succeeded.
 */
using SollaDex.GIS.Source;
using System;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace SollaDex.GIS.Source
{
    public class ShareMapTaskManager
    {
        /// <summary>
        /// The base folder shared by all three methods, built once when the class is first used.
        /// </summary>
        internal static String TaskPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"SDM", @"Task");

        public static void CreateTask(int projectId)
        {
            try
            {
                var path = System.IO.Path.Combine(TaskPath, projectId.ToString());
                if (Directory.Exists(path)) //如果保存目录存在，确保文件夹为空
                {
                    // Deletes recursively, so an existing data.json and any subfolders are removed
                    // before the folder is made again.
                    Directory.Delete(path, true);
                }
                Directory.CreateDirectory(path);
            }
            catch (Exception ex)
            {
                Log.Error("CreateTask error, " + ex.Message + "\n" + ex.StackTrace);
            }
        }
        
        public static SurveyTask GetSurveyTask(int projectId)
        {
            // A missing or unreadable data.json gives null.
            var path = System.IO.Path.Combine(System.IO.Path.Combine(TaskPath, projectId.ToString()), "data.json");
            if (System.IO.File.Exists(path))
            {
                try
                {
                    var result = System.IO.File.ReadAllText(path);
                    // Json.NET returns null for a file whose content is just null, so callers
                    // still get null in that case.
                    return JsonConvert.DeserializeObject<SurveyTask>(result);
                }
                catch (Exception ex)
                {
                    Log.Error(string.Format("GetSurveyTask:{0} error, {1}\n{2}", projectId, ex.Message, ex.StackTrace));
                }
            }
            return null;
        }

        /// <summary>
        /// Does nothing if the folder is absent; unlike CreateTask, it leaves no folder behind.
        /// </summary>
        public static void DeleteTask(int projectId)
        {
            try
            {
                var path = System.IO.Path.Combine(TaskPath, projectId.ToString());
                if (Directory.Exists(path)) //如果保存目录存在，确保文件夹为空
                {
                    Directory.Delete(path, true);
                }
            }
            catch (Exception ex)
            {
                Log.Error("DeleteTask error, " + ex.Message + "\n" + ex.StackTrace);
            }
        }
    }
}
