/*
 * Wraps an Aliyun OSS client to upload local files into one fixed bucket under a common key
 * prefix, and to download objects back to disk. A shared static client, built from the endpoint
 * and key constants, serves both PutObject and GetObject. CreateOSSClient builds a separate client
 * only to create a bucket. Upload failures are logged and reported as false, and upload progress
 * is written to the console through the callback.
 */
using Aliyun.OSS;
using SollaDex;
using System;
using System.IO;
using System.Windows;

namespace SollaDex.CloudPPK
{
	class AliYunHelper
	{
		/// <summary>
		/// This initializer reads the const fields declared below. Because they are compile-time
		/// constants, they already hold their values here.
		/// </summary>
		public static OssClient client = new OssClient(endpoint, accessKeyId, accessKeySecret);
		public const string accessKeyId = "YOUR_ACCESS_KEY_ID";
		public const string endpoint = "oss-cn-beijing.aliyuncs.com";
		public const string accessKeySecret = "YOUR_ACCESS_KEY_SECRET";

		public const string bucketName = "sample-bucket";
		public const string ObjectPath = "QX/";
		public const string urlPre="https://storage-bucket.example/QX/";
		public static Bucket CreateOSSClient(string bucketName)
		{
			OssClient client = new OssClient(endpoint, accessKeyId, accessKeySecret);
			try
			{
				// Any failure is logged and returns null instead of throwing, so callers must
				// check for null.
				return client.CreateBucket(bucketName);
			}
			catch (Exception ex)
			{
				Log.Error("创建oss对象失败: " + ex.Message);
				return null;
			}
		}
		public static bool PutObject(string objectName, string localFilename)
		{
			if (client == null)
				return false;
			try
			{
				// Keys are prefixed with ObjectPath, so "a.jpg" becomes "QX/a.jpg". urlPre ends
				// with the same prefix.
				objectName =ObjectPath+ objectName;

				using (var fs = File.Open(localFilename, FileMode.Open))
				{
					var putObjectRequest = new PutObjectRequest(bucketName, objectName, fs);
					// 指定传输进度回调函数
					putObjectRequest.StreamTransferProgress += streamProgressCallback;
					client.PutObject(putObjectRequest);
				}
				Log.Error("上传oss服务器成功！");
				return true;
			}
			catch (Aliyun.OSS.Common.OssException ex)
			{
				Log.Error(string.Format("上传oss失败,错误码: {0}; Error info: {1}. \nRequestID: {2}\tHostID: {3}",
					ex.ErrorCode, ex.Message, ex.RequestId, ex.HostId));
				return false;
			}
			catch (Exception ex)
			{
				Log.Error("上传oss失败: " + ex.Message);
				return false;
			}
		}
		public static void streamProgressCallback(object sender, StreamTransferProgressArgs args)
		{
			// The percentage uses integer arithmetic: 512 of 2048 bytes gives 25.
			Console.WriteLine(string.Format("ProgressCallback - Progress: {0}%, TotalBytes:{1}, TransferredBytes:{2} ",
				args.TransferredBytes * 100 / args.TotalBytes,
				args.TotalBytes, args.TransferredBytes));
		}
		public static void GetObject(string objectName)
		{
			// The download always goes to this one local path, whatever object is requested.
			var path = @"C:\Users\My\Desktop\test\test.txt";

			try
			{
				// The object name is used exactly as given, without the ObjectPath prefix that
				// PutObject adds.
				using (var requestStream = client.GetObject(bucketName, objectName).Content)
				{
					byte[] buf = new byte[1024];
					var fs = File.Open(path, FileMode.Create);
					var len = 0;
					// Copies in 1 KB chunks until Read returns 0 at the end of the stream.
					while ((len = requestStream.Read(buf, 0, 1024)) != 0)
					{
						fs.Write(buf, 0, len);
					}
					fs.Close();
				}
				Console.WriteLine("Get object succeeded");
			}
			catch (Exception ex)
			{
				Console.WriteLine("Get object failed. {0}", ex.Message);
			}
		}
	}
}
