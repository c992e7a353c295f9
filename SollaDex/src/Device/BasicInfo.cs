/*
 * Holds the identity of the connected camera: a display name, a DeviceModel value and a serial
 * number, plus a HasRead flag. The values come either from an XML file with Name and SerialNumber
 * elements (ParseFile, used by Reset for the defaults file) or from a camera's share.info through
 * ShareInfo (ParseShareFile). EditModel writes a chosen model back into the XML file. Read
 * failures are only logged, so callers check HasRead rather than catching exceptions.
 */
using System;
using System.IO;
using System.Xml.Linq;

namespace SollaDex.Device
{
    public class BasicInfo
    {
        public Boolean HasRead { get; set; }

        public DeviceModel Model { get; set; }

        public String Name { get; set; }

        public String SerialNumber { get; set; }
        

        /// <summary>
        /// Starts from the defaults file, so the fields hold default values but HasRead is false.
        /// </summary>
        public BasicInfo()
        {
            Reset();
        }

        public void Reset()
        {
            Log.Info("载入默认相机设置");

            // The path is built from the process's current directory, so the result depends on the
            // working directory at call time.
            String basicPath = Directory.GetCurrentDirectory() + @"\other\basic.xml";
            ParseFile(basicPath);
            // Set after parsing so that defaults never count as information read from a device,
            // even when the parse succeeds.
            HasRead = false;
        }

        /// <summary>
        /// Any failure (missing file or element, unknown model name) is logged and swallowed.
        /// Fields assigned before the failing step keep their new values, and HasRead keeps its
        /// previous value.
        /// </summary>
        public void ParseFile(String filePath)
        {
            try
            {
                Log.Info("读取相机基本信息：" + filePath);
                XElement root = XDocument.Load(filePath).Root;
                Name = root.Element("Name").Value.Replace(" ", "");

                // Spaces, hyphens and dots become enum-friendly text before parsing. For example,
                // "QX-20PRO" becomes "QX_20PRO", which matches DeviceModel.QX_20PRO; a name with
                // no matching member makes Enum.Parse throw.
                String tempName = Name.Replace(" ", "").Replace('-', '_').Replace(".", "_").ToUpper();
                Model = (DeviceModel)Enum.Parse(typeof(DeviceModel), tempName);
                SerialNumber = root.Element("SerialNumber").Value;
                Log.Info("型号：" + Name);
                Log.Info("序列号：" + SerialNumber);

                HasRead = true;

            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        /// <summary>
        /// Unlike ParseFile, a model name that does not match falls back to DeviceModel.DEFAULT
        /// instead of failing. Name keeps the raw camera model text from share.info.
        /// </summary>
        public void ParseShareFile(String filePath)
        {
            try
            {
                Log.Info("读取相机基本信息：" + filePath);
                ShareInfo info = new ShareInfo(filePath);
                Name = info.CameraModel;
                DeviceModel parseModel;
                // The match ignores case. A null CameraModel (no Model entry in share.info) throws
                // here, and the catch below logs it.
                if (Enum.TryParse(Name.Replace('-', '_').Replace(".", "_").Replace(".", "_").ToUpper(), true, out parseModel))
                    Model = parseModel;
                else
                    Model = DeviceModel.DEFAULT;

                SerialNumber = info.SN;
                Log.Info("型号：" + Name);
                Log.Info("序列号：" + SerialNumber);

                HasRead = true;

            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        /// <summary>
        /// Has no try/catch, so load or save errors reach the caller. Model and Name change only
        /// after the file is saved. With the uppercase enum names, a later ParseFile on the same
        /// file maps the stored name straight back to this model.
        /// </summary>
        public void EditModel(String filePath, DeviceModel model)
        {
            XDocument doc = XDocument.Load(filePath);
            doc.Root.Element("Name").Value = model.ToString();
            doc.Save(filePath);

            Model = model;
            Name = model.ToString();
        }
    }
}
