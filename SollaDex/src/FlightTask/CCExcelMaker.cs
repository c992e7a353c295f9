/*
 * Builds a spreadsheet of camera groups, per-photo positions and orientations, and import options,
 * then writes it to disk. The static Create overloads drive everything. They decide whether
 * orientation columns are written, call Init to create four sheets, add one group row per camera
 * (or one group for a single-camera flight), add one photo row per image, and save. Init must run
 * after WriteIMU is settled and before any AddGroup or AddPhoto call, because it builds the Photos
 * header from WriteIMU and creates the sheets those methods append to. Row counters advance by one
 * per added row, so data rows start just below each header.
 */
using NPOI.XSSF.UserModel;
using SollaDex.Device;
using SollaDex.Flight;
using SollaDex.Helper;
using SollaDex.POS;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SollaDex.FlightTask
{
    public class CCExcelMaker
    {
        /// <summary>
        /// CC是否写入IMU信息
        /// </summary>
        public bool WriteIMU { get; set; } = true;

        /// <summary>
        /// Column order here must match the cell indexes used in AddGroup.
        /// </summary>
        private static readonly string[] photoGroupsHeaders = new string[]
        {
            "Name",
            "Width",
            "Height",
            "FocalLength",
            "SensorSize",
            "PrincipalPointX",
            "PrincipalPointY",
            "K1",
            "K2",
            "K3",
            "P1",
            "P2"
        };

        /// <summary>
        /// The last three columns hold orientation; CreatePhotos drops them when WriteIMU is false,
        /// and AddPhoto fills columns 6 to 8 only when it is true.
        /// </summary>
        private static readonly string[] photosHeaders = new string[]
        {
            "Name",
            "PhotogroupName",
            "Directory",
            "Longitude",
            "Latitude",
            "Height",
            "Yaw",
            "Pitch",
            "Roll"
        };

        private static readonly string[] controlPointsHeaders = new string[]
        {
            "Name",
            "Longitude",
            "Latitude",
            "Height"
        };

        private NPOI.SS.UserModel.IWorkbook workBook;

        private NPOI.SS.UserModel.ISheet groupSheet;

        private NPOI.SS.UserModel.ISheet photoSheet;

        private NPOI.SS.UserModel.ICellStyle cellStyle;

        /// <summary>
        /// Last written row of the Photogroups sheet. It starts at 0, the header row, and is
        /// incremented before each write.
        /// </summary>
        private int groupIndex;

        /// <summary>
        /// Same scheme as groupIndex, for the Photos sheet.
        /// </summary>
        private int photoIndex;

        /// <summary>
        /// 导出数据
        /// </summary>
        /// <param name="dir"></param>
        /// <param name="flights"></param>
        /// <param name="coordinate"></param>
        public static void Create(string dir, IDevice device, List<IFlight> flights, EnumHelper.Coordinate coordinate, string flightName = "")
        {

            // With no flightName, one flight gives its date alone, and several give the first and
            // last dates joined by an underscore. With a flightName, its text is only tested for
            // emptiness: the first flight's date is followed by its FlightIndex, e.g. index 3 adds
            // _3.
            string flightTime;
            if (string.IsNullOrEmpty(flightName))
            {
                flightTime = flights.FirstOrDefault().FlightDate.ToString("yyyyMMdd")
                        + (flights.Count > 1 ? "_" + flights.LastOrDefault().FlightDate.ToString("yyyyMMdd") : "");
            }
            else
            {
                flightTime = flights.FirstOrDefault().FlightDate.ToString("yyyyMMdd")
                        + string.Format("_{0}", flights.FirstOrDefault().FlightIndex);
            }
            string flightName2 = $"BlockImport_{flightTime}.xlsx";
            string filePath = Path.Combine(dir, flightName2);

            // all is false here, so only images that were copied and not ignored are listed.
            Create(filePath, device, flights, coordinate, false);
        }

        public static void Create(string path, IDevice device, List<IFlight> flights, EnumHelper.Coordinate coordinate, bool all)
        {
            var ccExcelMaker = new CCExcelMaker();
            // Orientation columns are dropped only when no position record in any flight has IMU
            // data; with no position records at all, All is also true and they are dropped. This
            // must precede Init, which reads WriteIMU.
            if (flights.SelectMany(x => x.GetAllPOS()).All(x => !x.HasIMU))
            {
                ccExcelMaker.WriteIMU = false;
            }
            ccExcelMaker.Init(coordinate);

            // Only the first flight's type decides the grouping: a single-camera flight yields one
            // group built from the down camera, otherwise there is one group per direction, in
            // Camera.Directions order.
            if (flights[0] is SingleCameraFlight)
            {
                var str2 = "x";
                var c = device.Cameras[CameraDirection.Down];
                ccExcelMaker.AddGroup(str2, c.DewarpInfo);
            }
            else
            {
                foreach (CameraDirection camera in Camera.Directions)
                {
                    var str = Camera.DirectionNameAbbr[camera];
                    var camera1 = device.Cameras[camera];

                    ccExcelMaker.AddGroup(str, camera1.DewarpInfo);
                }
            }

            foreach (IFlight flight in flights)
            {
                // Rows are written by image index across directions, so photos taken at the same
                // index sit together. For example, with 3 front images and 2 down images, index 2
                // writes only the front one. Max throws if DicImage holds no lists.
                var maxIndex = flight.DicImage.Values.Max(x => x.Count);
                for (int i = 0; i < maxIndex; i++)
                {
                    foreach (CameraDirection camera in Camera.Directions)
                    {
                        var images = flight.DicImage[camera];
                        if (i < images.Count)
                        {
                            var image = images[i];
                            if (!all)
                            {
                                if (!image.Copied || image.Ignored)
                                    continue;
                            }

                            var str = Camera.DirectionNameAbbr[camera];
                            var droneName = device.Offset.SelectedDrone.Name;
                            // The direction abbreviation becomes the photo's group name, and the
                            // transferred position supplies its coordinates.
                            ccExcelMaker.AddPhoto(str, image.FilePath, image.TransferedPOS);
                        }
                    }
                }
            }

            // Save2 opens with FileMode.Create, so an existing file at path is replaced.
            ccExcelMaker.Save2(path);
        }

        public void Init(EnumHelper.Coordinate coordiante)
        {
            // One shared style (wrapped, centered, 9-point font) is applied to every cell created
            // through CreateCell.
            workBook = new XSSFWorkbook();
            cellStyle = workBook.CreateCellStyle();
            cellStyle.WrapText = true;
            cellStyle.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;
            cellStyle.VerticalAlignment = NPOI.SS.UserModel.VerticalAlignment.Center;
            var font = workBook.CreateFont();
            font.FontName = "宋体";
            font.FontHeightInPoints = 9;
            cellStyle.SetFont(font);

            // Sheets are created in this order, which is the order they appear in the workbook.
            this.CreatePhotogroups();
            this.CreatePhotos();
            this.CreateControlPoints();
            this.CreateOptions(coordiante);
        }

        /// <summary>
        /// 写入文件夹
        /// </summary>
        /// <param name="dir"></param>
        public void Save(string dir)
        {
            // The name carries the local time down to the second, so two saves to one directory
            // within the same second target the same file.
            string fullName = string.Format("BlockImport_{0:yyyy_MM_dd_HH_mm_ss}.xlsx", DateTime.Now);
            string filePath = Path.Combine(dir, fullName);
            Save2(filePath);
        }

        /// <summary>
        /// 写入文件
        /// </summary>
        /// <param name="filePath"></param>
        public void Save2(string filePath)
        {
            // FileMode.Create creates or truncates the file, and the using block closes the stream
            // once the workbook is written.
            using (FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            {
                workBook.Write(fs);
            }
        }

        private void CreatePhotogroups()
        {
            groupSheet = workBook.CreateSheet("Photogroups");
            var r = groupSheet.CreateRow(0);
            for (int i = 0; i < photoGroupsHeaders.Length; i++)
            {
                CreateCell(r, i, photoGroupsHeaders[i]);
                // NPOI column widths are in 1/256 of a character, so 4800 is about 18.75
                // characters.
                groupSheet.SetColumnWidth(i, 4800);
            }
        }

        private void CreatePhotos()
        {
            photoSheet = workBook.CreateSheet("Photos");
            var r = photoSheet.CreateRow(0);
            // Without IMU the loop stops 3 columns short: 9 headers minus 3 leaves 6, ending at
            // Height.
            for (int i = 0; i < photosHeaders.Length - (WriteIMU ? 0 : 3); i++)
            {
                CreateCell(r, i, photosHeaders[i]);
                photoSheet.SetColumnWidth(i, 4800);
            }
        }

        private void CreateControlPoints()
        {
            // Only the header row is written, and the sheet is not kept in a field, so this class
            // adds no control points.
            var sheet = workBook.CreateSheet("ControlPoints");
            var r = sheet.CreateRow(0);
            for (int i = 0; i < controlPointsHeaders.Length; i++)
            {
                CreateCell(r, i, controlPointsHeaders[i]);
                sheet.SetColumnWidth(i, 4800);
            }
        }

        private void CreateOptions(EnumHelper.Coordinate coordinate)
        {
            var sheet = workBook.CreateSheet("Options");
            var r0 = sheet.CreateRow(0);
            CreateCell(r0, 0, "OptionName");
            sheet.SetColumnWidth(0, 4800);
            CreateCell(r0, 1, "Value");
            sheet.SetColumnWidth(1, 4800);

            var r1 = sheet.CreateRow(1);
            CreateCell(r1, 0, "SRS");
            // The enum's integer value is written as the EPSG code, so each Coordinate member must
            // carry its EPSG number.
            CreateCell(r1, 1, $"EPSG:{(int)coordinate}");

            var r2 = sheet.CreateRow(2);
            CreateCell(r2, 0, "InRadians");
            // Stored as a boolean cell; false states that the angles are not in radians.
            CreateCell(r2, 1, false);

            // Rows 3 and 4 are created without any cells.
            sheet.CreateRow(3);
            sheet.CreateRow(4);
        }

        public void AddGroup(string name, DewarpInfo dewarp)
        {
            groupIndex++;
            // Width, height, focal length, sensor size and principal point go in as numeric cells.
            // The five distortion coefficients go in as text with ten decimals, e.g. 0.000012345
            // becomes 0.0000123450.
            var r = groupSheet.CreateRow(groupIndex);
            CreateCell(r, 0, name);
            CreateCell(r, 1, dewarp.ImageDimensions.Width);
            CreateCell(r, 2, dewarp.ImageDimensions.Height);

            CreateCell(r, 3, dewarp.FocalLength);
            CreateCell(r, 4, dewarp.SensorSize);
            CreateCell(r, 5, dewarp.PrincipalPoint.X);
            CreateCell(r, 6, dewarp.PrincipalPoint.Y);
            CreateCell(r, 7, dewarp.Distortion.K1.ToString("F10"));
            CreateCell(r, 8, dewarp.Distortion.K2.ToString("F10"));
            CreateCell(r, 9, dewarp.Distortion.K3.ToString("F10"));
            CreateCell(r, 10, dewarp.Distortion.P1.ToString("F10"));
            CreateCell(r, 11, dewarp.Distortion.P2.ToString("F10"));
        }

        public void AddPhoto(string group, string filePath, POSInfo pos)
        {
            // The path is split so that the sheet gets the file name and its folder in separate
            // columns.
            var dir = Path.GetDirectoryName(filePath);
            var filename = Path.GetFileName(filePath);
            photoIndex++;
            var r = photoSheet.CreateRow(photoIndex);
            CreateCell(r, 0, filename);
            CreateCell(r, 1, group);
            CreateCell(r, 2, dir);
            // Coordinates are written as text with eight decimals, and a missing value is written
            // as "0" rather than left blank.
            CreateCell(r, 3, pos.Longitude == null ? "0" : pos.Longitude.Value.ToString("F8"));
            CreateCell(r, 4, pos.Latitude == null ? "0" : pos.Latitude.Value.ToString("F8"));
            CreateCell(r, 5, pos.AbsoluteAltitude == null ? "0" : pos.AbsoluteAltitude.Value.ToString("F8"));
            // When the sheet has orientation columns, a photo without IMU gets the text null in
            // all three, while a photo with IMU but a missing angle gets 0.
            if (WriteIMU)
            {
                if (pos.HasIMU)
                {
                    CreateCell(r, 6, pos.Yaw == null ? "0" : pos.Yaw.Value.ToString("F2"));
                    CreateCell(r, 7, pos.Pitch == null ? "0" : pos.Pitch.Value.ToString("F2"));
                    // Roll is written with its sign flipped, e.g. 1.5 becomes -1.50; AddCCPhoto
                    // writes it unchanged.
                    CreateCell(r, 8, pos.Roll == null ? "0" : (-pos.Roll.Value).ToString("F2"));
                }
                else
                {
                    CreateCell(r, 6, "null");
                    CreateCell(r, 7, "null");
                    CreateCell(r, 8, "null");
                }

            }

        }

        /// <summary>
        /// Fills the same columns as AddPhoto, except that roll keeps its original sign.
        /// </summary>
        public void AddCCPhoto(string group, string filePath, POSInfo pos)
        {
            var dir = Path.GetDirectoryName(filePath);
            var filename = Path.GetFileName(filePath);
            photoIndex++;
            var r = photoSheet.CreateRow(photoIndex);
            CreateCell(r, 0, filename);
            CreateCell(r, 1, group);
            CreateCell(r, 2, dir);
            CreateCell(r, 3, pos.Longitude == null ? "0" : pos.Longitude.Value.ToString("F8"));
            CreateCell(r, 4, pos.Latitude == null ? "0" : pos.Latitude.Value.ToString("F8"));
            CreateCell(r, 5, pos.AbsoluteAltitude == null ? "0" : pos.AbsoluteAltitude.Value.ToString("F8"));
            if (WriteIMU)
            {
                if (pos.HasIMU)
                {
                    CreateCell(r, 6, pos.Yaw == null ? "0" : pos.Yaw.Value.ToString("F2"));
                    CreateCell(r, 7, pos.Pitch == null ? "0" : pos.Pitch.Value.ToString("F2"));
                    CreateCell(r, 8, pos.Roll == null ? "0" : pos.Roll.Value.ToString("F2"));
                }
                else
                {
                    CreateCell(r, 6, "null");
                    CreateCell(r, 7, "null");
                    CreateCell(r, 8, "null");
                }

            }

        }

        /// <summary>
        /// The three overloads differ only in value type: strings become text cells, doubles
        /// numeric cells and booleans boolean cells, all with the shared style. The XSSFCell cast
        /// relies on Init having created an XSSF workbook.
        /// </summary>
        private void CreateCell(NPOI.SS.UserModel.IRow row, int columnIndex, string value)
        {
            XSSFCell xSSFCell = (XSSFCell)row.CreateCell(columnIndex);
            xSSFCell.CellStyle = cellStyle;
            xSSFCell.SetCellValue(value);
        }

        private void CreateCell(NPOI.SS.UserModel.IRow row, int columnIndex, double value)
        {
            XSSFCell xSSFCell = (XSSFCell)row.CreateCell(columnIndex);
            xSSFCell.CellStyle = cellStyle;
            xSSFCell.SetCellValue(value);
        }

        private void CreateCell(NPOI.SS.UserModel.IRow row, int columnIndex, bool value)
        {
            XSSFCell xSSFCell = (XSSFCell)row.CreateCell(columnIndex);
            xSSFCell.CellStyle = cellStyle;
            xSSFCell.SetCellValue(value);
        }
    }
}
