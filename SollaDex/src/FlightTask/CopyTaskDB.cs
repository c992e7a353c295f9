/*
 * Keeps the state of one copy job in its own SQLite file: the target folder, the job state, the
 * config and offset as XML, the camera dewarp values, the KML borders, the flights, and the images
 * already copied. Create clones a template database into a new timestamped file, and the filePath
 * constructor reopens an existing one. The Set methods fill the tables and the Get methods rebuild
 * objects from them. GetFlights (also run by SetFlights) must come before CheckImageCopied or
 * AddCopiedImage, because both look up flight row ids in DicFlightID. Image inserts are queued in
 * lstCmd under objLock and written in one transaction by ExecuteAdd.
 */
using SollaDex.Device;
using SollaDex.Flight;
using SollaDex.Imaging;
using SollaDex.KML;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace SollaDex.FlightTask
{
	public class CopyTaskDB
	{
		/// <summary>
		/// FileName and DBConnectString are derived from this path, so it must be set before Open.
		/// </summary>
		public string FilePath = "";

		/// <summary>
		/// Sent to ShareDB.UpdateTaskState as the job key. Nothing in this class assigns it.
		/// </summary>
		public int ID;

		public SQLiteConnection Conn;

		/// <summary>
		/// Maps device flights to ids in the flight table. GetFlights rebuilds it; a flight missing
		/// from it makes CheckImageCopied throw KeyNotFoundException.
		/// </summary>
		public Dictionary<IFlight, int> DicFlightID;

		/// <summary>
		/// Queued image insert statements, each ending in ';' so that ExecuteAdd can join them into
		/// one batch.
		/// </summary>
		public List<string> lstCmd = new List<string>();
		public string FileName => Path.GetFileName(FilePath);
		public string DBConnectString => "Data Source=" + FilePath + ";Initial Catalog=sqlite;Integrated Security=True;Max Pool Size=10";
		/// <summary>
		/// Guards lstCmd and the batch flush, and the flight insert in SetFlights.
		/// </summary>
		private object objLock = new object();

		/// <summary>
		/// Copies other\cp2.db from the working directory into other\copy_task under a name stamped
		/// to the millisecond, then opens it. File.Copy does not overwrite, so a second Create in
		/// the same millisecond throws.
		/// </summary>
		public static CopyTaskDB Create()
		{
			string txt = Path.Combine(Directory.GetCurrentDirectory(), "other\\copy_task");
			if (!Directory.Exists(txt))
			{
				Directory.CreateDirectory(txt);
			}
			string text = Path.Combine(txt, $"cp2_{DateTime.Now:yyyyMMddHHmmssfff}.db");
			File.Copy(Path.Combine(Directory.GetCurrentDirectory(), "other\\cp2.db"), text);

			CopyTaskDB copyTaskDB = new CopyTaskDB();
			copyTaskDB.FilePath = text;
			copyTaskDB.Conn = new SQLiteConnection(copyTaskDB.DBConnectString);
			copyTaskDB.Conn.Open();
			return copyTaskDB;
		}

		public CopyTaskDB()
		{
		}

		public CopyTaskDB(string filePath)
		{
			FilePath = filePath;
			Open();
		}

		/// <summary>
		/// Replaces Conn without closing any connection already held.
		/// </summary>
		public void Open()
		{
			Conn = new SQLiteConnection(DBConnectString);
			Conn.Open();
		}

		/// <summary>
		/// Acts only on an open connection. After disposing, it forces a collection and waits for
		/// pending finalizers so that undisposed readers and commands are finalized. Errors are
		/// logged as warnings and are not rethrown.
		/// </summary>
		public void Disconnect()
		{
			try
			{
				if (Conn != null && Conn.State == ConnectionState.Open)
				{
					Conn.Close();
					Conn.Dispose();
					GC.Collect();
					GC.WaitForPendingFinalizers();
				}
			}
			catch (Exception ex)
			{
				Log.Warn(FilePath + "断开连接异常");
				Log.Warn(ex.Message);
			}
		}

		/// <summary>
		/// Disconnects first so the file is no longer held open. A blank or missing path is
		/// skipped.
		/// </summary>
		public void Delete()
		{
			Disconnect();
			if (!string.IsNullOrWhiteSpace(FilePath) && File.Exists(FilePath))
			{
				File.Delete(FilePath);
			}
		}

		/// <summary>
		/// Serializes config and offset to UTF-8 XML and inserts one config row with state 0 and
		/// the local time. cameras must hold exactly one camera for each of Front, Back, Left,
		/// Right and Down. Otherwise Single throws before anything is written. Each DewarpInfo is
		/// stored as its string form.
		/// </summary>
		public void SetConfig(string copyPath, CopyConfig config, SupportDevice offset, List<ICamera> cameras)
		{
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(CopyConfig));
			MemoryStream memoryStream = new MemoryStream();
			xmlSerializer.Serialize((Stream)memoryStream, (object)config);
			string configXml = Encoding.UTF8.GetString(memoryStream.ToArray());
			memoryStream.Dispose();
			XmlSerializer offsetSerializer = new XmlSerializer(typeof(SupportDevice));
			MemoryStream offsetStream = new MemoryStream();
			offsetSerializer.Serialize((Stream)offsetStream, (object)offset);
			string offsetXml = Encoding.UTF8.GetString(offsetStream.ToArray());
			offsetStream.Dispose();
			string commandText = string.Concat(new string[3]
			{
				"insert into config (target_dir, state, create_time, config_xml, offset_xml, ",
				"dewarp_f, dewarp_b, dewarp_l, dewarp_r, dewarp_d) values ",
				"(@target_dir, 0, @create_time, @config_xml, @offset_xml, @dewarp_f, @dewarp_b, @dewarp_l, @dewarp_r, @dewarp_d)"
			});
			SQLiteCommand sQLiteCommand = new SQLiteCommand(commandText, Conn);
			sQLiteCommand.Parameters.AddWithValue("@target_dir", $"{copyPath}");
			sQLiteCommand.Parameters.AddWithValue("@create_time", $"{DateTime.Now:yyyy-MM-dd HH:mm:ss}");
			sQLiteCommand.Parameters.AddWithValue("@config_xml", configXml);
			sQLiteCommand.Parameters.AddWithValue("@offset_xml", offsetXml);
			sQLiteCommand.Parameters.AddWithValue("@dewarp_f", $"{cameras.Single(x => x.Direction == CameraDirection.Front).DewarpInfo}");
			sQLiteCommand.Parameters.AddWithValue("@dewarp_b", $"{cameras.Single(x => x.Direction == CameraDirection.Back).DewarpInfo}");
			sQLiteCommand.Parameters.AddWithValue("@dewarp_l", $"{cameras.Single(x => x.Direction == CameraDirection.Left).DewarpInfo}");
			sQLiteCommand.Parameters.AddWithValue("@dewarp_r", $"{cameras.Single(x => x.Direction == CameraDirection.Right).DewarpInfo}");
			sQLiteCommand.Parameters.AddWithValue("@dewarp_d", $"{cameras.Single(x => x.Direction == CameraDirection.Down).DewarpInfo}");
			sQLiteCommand.ExecuteReader();
		}

		/// <summary>
		/// Reads only the first config row, by column position: 1 target dir, 2 state, 4 config
		/// XML, 5 offset XML. Column 3, the create time, is skipped. If the table is empty, Read
		/// returns false and GetString throws.
		/// </summary>
		public void GetConfig(out string copyPath, out CopyState state, out CopyConfig config, out SupportDevice offset)
		{
			SQLiteDataReader sQLiteDataReader = new SQLiteCommand("select * from config", Conn).ExecuteReader();
			sQLiteDataReader.Read();
			copyPath = sQLiteDataReader.GetString(1);
			state = (CopyState)sQLiteDataReader.GetInt32(2);
			MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(sQLiteDataReader.GetString(4)));
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(CopyConfig));
			config = (CopyConfig)xmlSerializer.Deserialize(stream);
			stream.Dispose();
			MemoryStream offsetStream = new MemoryStream(Encoding.UTF8.GetBytes(sQLiteDataReader.GetString(5)));
			xmlSerializer = new XmlSerializer(typeof(SupportDevice));
			offset = (SupportDevice)xmlSerializer.Deserialize(offsetStream);
			offsetStream.Dispose();
		}

		/// <summary>
		/// A null filter or an empty filter writes nothing.
		/// </summary>
		public void SetKML(KMLFilter kmlFilter)
		{
			if (kmlFilter == null || kmlFilter.KMLList.Count == 0)
			{
				return;
			}
			string text = "";
			foreach (KMLRegion kML in kmlFilter.KMLList)
			{
				foreach (List<PointF> originBorder in kML.OriginBorders)
				{
					if (originBorder.Count != 0)
					{
						// The row name is the region path plus the border index, so the second
						// border of "a.kml" becomes "a.kml_1". Empty borders are skipped, which
						// can leave gaps in the indexes.
						string name = $"{kML.FilePath}_{kML.OriginBorders.IndexOf(originBorder)}";
						text = $"insert into kml (name, median) values (@name, {kML.Median})";
						SQLiteCommand insertCommand = new SQLiteCommand(text, Conn);
						insertCommand.Parameters.AddWithValue("@name", name);
						insertCommand.ExecuteNonQuery();
						text = "select * from kml where name = @name";
						SQLiteCommand selectCommand = new SQLiteCommand(text, Conn);
						selectCommand.Parameters.AddWithValue("@name", name);
						// Reads the new row back by its unique name to get its id from column 0.
						DbDataReader dbDataReader = selectCommand.ExecuteReader();
						dbDataReader.Read();
						int kmlId = dbDataReader.GetInt32(0);
						text = "";
						for (int i = 0; i < originBorder.Count; i++)
						{
							// Invariant culture keeps the decimal point a dot inside the SQL text,
							// whatever the machine locale.
							text += $"insert into kml_point (kml_id, x, y) values ({kmlId}, {originBorder[i].X.ToString(CultureInfo.InvariantCulture)}, {originBorder[i].Y.ToString(CultureInfo.InvariantCulture)});";
						}
						SQLiteTransaction sQLiteTransaction = Conn.BeginTransaction();
						new SQLiteCommand(text, Conn).ExecuteNonQuery();
						sQLiteTransaction.Commit();
					}
				}
			}
		}

		/// <summary>
		/// Each kml row becomes its own region with a single border made from its points, and the
		/// stored "path_index" name becomes FilePath. A region saved with several borders therefore
		/// comes back as several regions.
		/// </summary>
		public KMLFilter GetKML()
		{
			KMLFilter kMLFilter = new KMLFilter();
			SQLiteDataReader sQLiteDataReader = new SQLiteCommand("select * from kml", Conn).ExecuteReader();
			while (sQLiteDataReader.Read())
			{
				int kmlId = sQLiteDataReader.GetInt32(0);
				string name = sQLiteDataReader.GetString(1);
				int median = sQLiteDataReader.GetInt32(2);
				KMLRegion kMLRegion = new KMLRegion();
				kMLRegion.FilePath = name;
				kMLRegion.Median = median;
				SQLiteDataReader pointReader = new SQLiteCommand("select * from kml_point where kml_id = " + kmlId, Conn).ExecuteReader();
				List<PointF> list = new List<PointF>();
				while (pointReader.Read())
				{
					// Columns 2 and 3 of kml_point hold x and y.
					PointF point = new PointF
					{
						X = pointReader.GetFloat(2),
						Y = pointReader.GetFloat(3)
					};
					list.Add(point);
				}
				kMLRegion.OriginBorders.Add(list);
				kMLRegion.CreateRegion();
				kMLFilter.KMLList.Add(kMLRegion);
			}
			return kMLFilter;
		}

		/// <summary>
		/// Inserts one flight row for each flight, then rebuilds DicFlightID through GetFlights.
		/// </summary>
		public void SetFlights(IDevice device, List<IFlight> flights)
		{
			foreach (IFlight flight in flights)
			{
				string text = "insert into flight (name, hash,origFlightName,flightCustomContent) values (@name, @hash, @origFlightName, @flightCustomContent);";
				SQLiteCommand sQLiteCommand = new SQLiteCommand(text, Conn);
				sQLiteCommand.Parameters.AddWithValue("@name", $"{flight.FlightName}");
				sQLiteCommand.Parameters.AddWithValue("@hash", $"{flight.Hash}");
				sQLiteCommand.Parameters.AddWithValue("@origFlightName", $"{flight.OrigFlightName}");
				sQLiteCommand.Parameters.AddWithValue("@flightCustomContent", $"{flight.FlightCustomContent}");
				lock (objLock)
				{
					sQLiteCommand.ExecuteNonQuery();
				}
				sQLiteCommand = new SQLiteCommand("select * from flight where name = @name and hash = @hash;", Conn);
				sQLiteCommand.Parameters.AddWithValue("@name", $"{flight.FlightName}");
				sQLiteCommand.Parameters.AddWithValue("@hash", $"{flight.Hash}");
				SQLiteDataReader sQLiteDataReader = sQLiteCommand.ExecuteReader();
				sQLiteDataReader.Read();
				sQLiteDataReader.GetInt32(0);
			}
			GetFlights(device);
		}

		/// <summary>
		/// Each row must match exactly one device flight by original name and hash. A matched
		/// BaseFlight then takes its name and custom content from the database. Zero or several
		/// matches fall back to RemainImageFlight, compared by current name and hash. Unmatched
		/// rows are logged, stay out of the map and make the result false, and the loop continues.
		/// </summary>
		public bool GetFlights(IDevice device)
		{
			DicFlightID = new Dictionary<IFlight, int>();
			SQLiteDataReader sQLiteDataReader = new SQLiteCommand("select * from flight", Conn).ExecuteReader();
			bool result = true;
			while (sQLiteDataReader.Read())
			{
				int flightId = sQLiteDataReader.GetInt32(0);
				string name = sQLiteDataReader.GetString(1);
				string hash = sQLiteDataReader.GetString(2);
				string origName = sQLiteDataReader.GetString(3);
				string newContent = sQLiteDataReader.GetString(4);
				IEnumerable<IFlight> source = device.Flights.Where(x => x.OrigFlightName == origName && x.Hash == hash);
				if (source.Count() == 1)
				{
					DicFlightID[source.Single()] = flightId;
					if (source.Single() is BaseFlight baseFlight)
					{
						baseFlight.FlightName = name;
						baseFlight.FlightCustomContent = newContent;
					}
					continue;
				}
				if (device.RemainImageFlight.FlightName == name && device.RemainImageFlight.Hash == hash)
				{
					DicFlightID[device.RemainImageFlight] = flightId;
					continue;
				}
				result = false;
				Log.Error("cpdb中有架次无法匹配");
			}
			return result;
		}

		public bool CheckImageCopied(IFlight flight, CameraDirection direction, ImageInfo image)
		{
			// Returns true when a row exists for this flight id, direction number and original
			// image name.
			SQLiteCommand sQLiteCommand = new SQLiteCommand($"select * from image where flight_id = {DicFlightID[flight]} and " + $"direction = {(int)direction} and name = @name", Conn);
			sQLiteCommand.Parameters.AddWithValue("@name", $"{image.OriginName}");
			using (SQLiteDataReader sQLiteDataReader = sQLiteCommand.ExecuteReader())
			{
				return sQLiteDataReader.HasRows;
			}
		}

		/// <summary>
		/// Flights not in DicFlightID are logged and skipped. Quotes are doubled because the names
		/// go into the SQL text as literals. The queue is flushed once it reaches executeCount. The
		/// default of 1 writes at once, while 50 writes fifty rows in one transaction.
		/// </summary>
		public void AddCopiedImage(IFlight flight, CameraDirection direction, ImageInfo image, int executeCount = 1)
		{
			if (!DicFlightID.Keys.Contains(flight))
			{
				Log.Error("数据库:" + FileName + ",DicFlightID不存在" + flight.FlightName);
				return;
			}
			string originName = $"{image.OriginName}".Replace("'", "''");
			string newName = $"{image.FileName}".Replace("'", "''");
			string item = "";
			item = "insert into image (flight_id, direction, name, new_name) values ";
			item += $"({DicFlightID[flight]}, {(int)direction}, '{originName}', '{newName}');";
			lock (objLock)
			{
				lstCmd.Add(item);
			}
			if (lstCmd.Count >= executeCount)
			{
				ExecuteAdd();
			}
		}

		/// <summary>
		/// The queue is joined and cleared before it runs. A batch that fails is rolled back and
		/// logged, and its rows are not queued again.
		/// </summary>
		public void ExecuteAdd()
		{
			lock (objLock)
			{
				if (lstCmd.Count == 0)
				{
					return;
				}
				string sql = "";
				lstCmd.ForEach(delegate (string x)
				{
					sql += x;
				});
				lstCmd.Clear();
				SQLiteTransaction sQLiteTransaction = Conn.BeginTransaction();
				try
				{
					new SQLiteCommand(sql, Conn).ExecuteNonQuery();
					sQLiteTransaction.Commit();
				}
				catch (Exception e)
				{
					sQLiteTransaction.Rollback();
					Log.Exception(e);
				}
			}
		}

		/// <summary>
		/// Sets the state on every config row and mirrors it to ShareDB under ID.
		/// </summary>
		public void UpdateTaskState(CopyState state)
		{
			new SQLiteCommand($"update config set state = {(int)state}", Conn).ExecuteNonQuery();
			ShareDB.UpdateTaskState(ID, state);
		}
	}
}
