/*
 * Download contract in which a client prepares a resource through one of five PrepareDownload
 * variants, each taking a different parameter set. Download and FinishDownload take no arguments,
 * so what they act on must come from state held in the session.
 */
using System.ServiceModel;

namespace SollaDex.Common
{
    /// <summary>
    /// SessionMode.Required rejects bindings without sessions, such as BasicHttpBinding;
    /// NetTcpBinding supports them.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface IDownloadService
    {
        [OperationContract]
        PrepareDownloadResult PrepareDownload(PrepareDownloadParam param);
        [OperationContract]
        PrepareDownloadResult PrepareDownload2(PrepareDownloadParam2 param);
        //返回文件MD5值
        [OperationContract]
        PrepareDownloadResult PrepareDownload3(PrepareDownloadParam3 param);

        [OperationContract]
        //返回文件MD5值
        PrepareDownloadResult PrepareDownload4(PrepareDownloadParam4 param);

        //定制资源下载
        [OperationContract]
        PrepareDownloadResult PrepareDownload5(PrepareDownloadParam5 param);

        [OperationContract]
        DownloadBlock Download();

        [OperationContract]
        void FinishDownload();
    }
}
