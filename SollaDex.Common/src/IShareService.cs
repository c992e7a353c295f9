/*
 * WCF contract covering several areas: software and firmware version lookups and downloads, log
 * and file uploads, feedback, camera status reports, user and device records, and date storage
 * keyed by serial number.
 */
using System;
using System.Data;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace SollaDex.Common
{
    [ServiceContract]
    public interface IShareService
    {
        [OperationContract]
        Version GetLatestSoftwareVersion();

        [OperationContract]
        void Test();

        [OperationContract]
        void Report(string ip, string mac);

        [OperationContract()]
        Version GetLatestVersion();

        [OperationContract()]
        Version GetLatestVersionByModel(string model);

        [OperationContract()]
        Version GetLatestFirmware();

        [OperationContract()]
        Version GetLatestFirmwareByModel(string model);

        /// <summary>
        /// Message contracts are used on both sides, so download size and status arrive in headers
        /// and the file in the body.
        /// </summary>
        [OperationContract()]
        DownloadResult DownloadLatestVersion(DownloadParam param);

        [OperationContract()]
        DownloadResult DownloadLatestFirmware(DownloadParam param);

        /// <summary>
        /// UploadParam is a message contract, so its metadata travels as headers and the file as
        /// the stream body.
        /// </summary>
        [OperationContract()]
        void UploadPOS(UploadParam param);

        [OperationContract()]
        void UploadLog(UploadParam param);

        [OperationContract()]
        void Feedback(string contact, string msg);


        /// <summary>
        /// shutterCount is nullable, so a report can leave it out.
        /// </summary>
        [OperationContract()]
        void UploadCameraStatus(string guid, string sn, string model,
           int direction, string exposureTime, string ISOSpeedRatings, string contrast,
           string saturation, string sharpness, string whiteBalanceMode, int? shutterCount);

        [OperationContract()]
        bool CheckBackupDevice(string sn);

        [OperationContract()]
        bool InsertUser(UserEntity entity);

        [OperationContract()]
        UserEntity SelectUser(string username);

        [OperationContract()]
        bool UpdateUser(UserEntity entity);

        /// <summary>
        /// A ref parameter makes WCF send the table to the service and return the updated table,
        /// with the bool giving status.
        /// </summary>
        [OperationContract()]
        bool GetTable(ref DataTable dataTable);

        /// <summary>
        /// dateTime is passed by ref, so its value comes back from the service together with the
        /// bool result.
        /// </summary>
        [OperationContract()]
        bool GetDateTime(string sn, ref DateTime dateTime);
        [OperationContract()]
        bool IsSNExist(string sn);

        [OperationContract()]
        bool InsertDateTime(string sn, DateTime dateTime);
        [OperationContract()]
        bool UpdateDateTime(string sn, DateTime dateTime);

        [OperationContract()]
        DeviceEntity SelectDevice(string sn);

        [OperationContract()]
        bool UpdateDevice(DeviceEntity entity);
    }
}
