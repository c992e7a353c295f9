/*
 * Keeps one static SQLite connection to a local database that records copy tasks per camera; each
 * task row names a task file stored under other\copy_task. Init must run before any query, because
 * every command uses Conn. A camera row is found or created by model and serial number. New tasks
 * start in state 0. States 1, 2, 3 and 101 count as unfinished: GetUncompleteCopyTask resumes the
 * newest of these, and AbandonCopyTask sets all of them to 102. Only the two state-update methods
 * check the connection and take objLock.
 */
using SollaDex.Device;
using SollaDex.FlightTask;
using SollaDex.KML;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Linq;

namespace SollaDex
{
    /// <summary>
    /// 供拷贝和补生成起飞点文件时使用的本地数据库
    /// </summary>
    public class ShareDB
    {
        /// <summary>
        /// Null until Init and shared by every method.
        /// </summary>
        public static SQLiteConnection Conn;
        public static bool IsConnected
        {
            get { return Conn != null && Conn.State == ConnectionState.Open; }
        }
        private static object objLock = new object();

        public static string DBConnectString = "";

        /// <summary>
        /// Creates the task-file folder and opens the database, both relative to the current
        /// directory. A failure to open throws, so the method returns only true.
        /// </summary>
        public static bool Init()
        {
            //创建文件夹
            string copyTaskDir = Path.Combine(Directory.GetCurrentDirectory(), "other\\copy_task");
            if (!Directory.Exists(copyTaskDir))
            {
                Directory.CreateDirectory(copyTaskDir);
            }
            //数据库地址
            string dbPath = Path.Combine(Directory.GetCurrentDirectory(), "other\\se5.db");
            Log.Info("数据库文件路径：" + dbPath);
            //连接数据库
            DBConnectString = "Data Source=" + dbPath + ";Initial Catalog=sqlite;Integrated Security=True;Max Pool Size=10";
            Conn = new SQLiteConnection(DBConnectString);
            Conn.Open();
            return true;
        }

        /// <summary>
        /// Acts only when the connection is open. Forcing a collection and waiting for finalizers
        /// lets unreleased commands and readers that refer to the connection be finalized before
        /// the method returns.
        /// </summary>
        public static void Disconnect()
        {
            try
            {
                if (IsConnected)
                {
                    Conn.Close();
                    Conn.Dispose();
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
            }
            catch (Exception e)
            {
                Log.Warn("ShareDB断开连接异常");
                Log.Warn(e.Message);
                return;
            }
        }

        /// <summary>
        /// string.Format turns a null model or serial number into an empty string, so both
        /// parameters are always strings.
        /// </summary>
        private static SQLiteCommand NewDeviceCommand(string sql, IDevice device)
        {
            SQLiteCommand command = new SQLiteCommand(sql, Conn);
            command.Parameters.AddWithValue("@model", string.Format("{0}", device.BasicInfo.Model));
            command.Parameters.AddWithValue("@sn", string.Format("{0}", device.BasicInfo.SerialNumber));
            return command;
        }

        /// <summary>
        /// Uses column 0 of the camera row as its id. If no row exists, the method inserts one and
        /// queries again, so repeated calls for the same model and serial number return the same
        /// id.
        /// </summary>
        public static int GetCameraID(IDevice device)
        {
            //先尝试搜索，即使已经insert过，搜索也不会insert第二次
            SQLiteCommand command = NewDeviceCommand("select * from camera where model = @model and sn = @sn", device);
            SQLiteDataReader reader = command.ExecuteReader();
            if (reader.Read())
            {
                return reader.GetInt32(0);
            }
            command = NewDeviceCommand("insert into camera (model, sn) values (@model, @sn)", device);
            command.ExecuteNonQuery();

            command = NewDeviceCommand("select * from camera where model = @model and sn = @sn", device);
            reader = command.ExecuteReader();
            reader.Read();
            return reader.GetInt32(0);
        }

        /// <summary>
        /// ShareDB中是否存在未完成的CopyTask
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public static bool HasUncompleteCopyTask(IDevice device)
        {
            // Joins tasks to their camera and reports whether any unfinished task exists for this
            // model and serial number.
            SQLiteCommand command = NewDeviceCommand("select * from copy_task as ct left join camera as c on ct.camera_id = c.id " +
                "where (ct.state = 1 or ct.state = 2 or ct.state = 3 or ct.state = 101) " +
                "and c.model = @model and c.sn = @sn order by create_time desc;", device);
            SQLiteDataReader reader = command.ExecuteReader();
            return reader.Read();
        }

        /// <summary>
        /// 根据ShareDB本地记录的文件，获取未完成拷贝任务的实例
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public static CopyTask GetUncompleteCopyTask(IDevice device, out string msg)
        {
            // Takes only the first row in descending create_time order, which is the task this
            // method resumes.
            SQLiteCommand command = NewDeviceCommand("select ct.id, ct.task_file from copy_task as ct left join camera as c on ct.camera_id = c.id " +
                "where (ct.state = 1 or ct.state = 2 or ct.state = 3 or ct.state = 101) " +
                "and c.model = @model and c.sn = @sn order by create_time desc;", device);
            SQLiteDataReader reader = command.ExecuteReader();
            if (!reader.Read())
            {
                msg = "未找到未完成的拷贝任务";
                return null;
            }
            int id = reader.GetInt32(0);
            string copyTaskFileName = reader.GetString(1);
            // task_file holds a bare file name, resolved inside the copy_task folder.
            string copyTaskFile = Path.Combine(Directory.GetCurrentDirectory(), "other\\copy_task\\" + copyTaskFileName);

            CopyTaskDB db = new CopyTaskDB(copyTaskFile);
            db.ID = id;

            db.GetConfig(out string copyPath, out CopyState state, out CopyConfig copyConfig, out SupportDevice targetDevice);
            KMLFilter kmlFilter = db.GetKML();
            // A task file missing any of its flights is not resumed; the caller receives null and
            // a message.
            if (!db.GetFlights(device))
            {
                msg = "拷贝任务中的架次有缺失";
                return null;
            }

            if (!Directory.Exists(copyPath))
            {
                // This marks every unfinished task as abandoned, for all cameras, not just this
                // device's task.
                AbandonCopyTask();
                msg = "拷贝目标文件夹已不存在";
                return null;
            }
            
            CopyTask task = new CopyTask(device);
            task.DB = db;
            task.State = state;
            task.CopyPath = copyPath;
            task.CopyConfig = copyConfig;
            task.TargetDevice = targetDevice;
            task.KMLFilter = kmlFilter;

            msg = "";
            return task;
        }

        /// <summary>
        /// 下一次拷贝时可以判断是否继续上一次任务
        /// 最好调用此函数随即复制当前拷贝任务，否则调用者可能搜索不到本条记录
        /// </summary>
        public static CopyTaskDB NewCopyTaskDB(IDevice device, List<Flight.IFlight> flights, string copyPath, CopyConfig config, SupportDevice offset, KMLFilter kmlFilter)
        {
            // Writes the config, KML filter and flights into a new task file, then registers it
            // with state 0. Because 0 is not an unfinished state, the lookup methods find the task
            // only after its state is updated.
            CopyTaskDB db = CopyTaskDB.Create();
            db.SetConfig(copyPath, config, offset, device.Cameras.Values.ToList());
            db.SetKML(kmlFilter);
            db.SetFlights(device, flights);

            int camera_id = GetCameraID(device);
            DateTime createTime = DateTime.Now;

            SQLiteCommand command = new SQLiteCommand("insert into copy_task (camera_id, task_file, state, create_time) values " +
                "(" + camera_id + ", @taskFile, 0, @createTime)", Conn);
            command.Parameters.AddWithValue("@taskFile", string.Format("{0}", db.FileName));
            command.Parameters.AddWithValue("@createTime", createTime.ToString());
            command.ExecuteNonQuery();

            // The new row's id is read back by matching the camera id and the same createTime
            // string that was just inserted.
            command = new SQLiteCommand("select id from copy_task where camera_id = " + camera_id + " and create_time = @createTime", Conn);
            command.Parameters.AddWithValue("@createTime", createTime.ToString());
            SQLiteDataReader reader = command.ExecuteReader();
            reader.Read();
            db.ID = reader.GetInt32(0);

            return db;
        }

        /// <summary>
        /// 放弃所有未完成的拷贝任务
        /// </summary>
        public static void AbandonCopyTask()
        {
            if (!IsConnected)
            {
                Log.Warn("未连接到ShareDB");
                return;
            }
            SQLiteCommand command = new SQLiteCommand("update copy_task set state = 102 where state = 1 or state = 2 or state = 3 or state = 101;", Conn);
            // The lock serializes only the two update methods; the other queries run without it.
            lock (objLock)
            {
                try
                {
                    command.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    Log.Warn("修改拷贝任务状态异常");
                    Log.Warn(e.Message);
                    return;
                }
            }
        }

        /// <summary>
        /// 修改数据库中某条CopyTask的状态
        /// </summary>
        /// <param name="taskid"></param>
        /// <param name="state"></param>
        public static void UpdateTaskState(int taskid, CopyState state)
        {
            if (!IsConnected)
            {
                Log.Warn("未连接到ShareDB");
                return;
            }
            // The state is stored as its integer value, matching the numeric states that the
            // lookup queries compare against.
            SQLiteCommand command = new SQLiteCommand("update copy_task set state = " + (int)state +
                " where id = " + taskid + ";", Conn);
            lock (objLock)
            {
                try
                {
                    command.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    Log.Warn("修改拷贝任务状态异常");
                    Log.Warn(e.Message);
                    return;
                }
            }
        }
    }
}
