// Stand-in for the Aliyun OSS client (not served): a bucket is a folder under OSS\ beside the program, an object a
// file in it (a key's '/' makes subfolders). The endpoint and keys are not checked; nothing leaves the machine.
using System;
using System.IO;
using Aliyun.OSS.Common;

namespace Aliyun.OSS
{
    public class OssClient
    {
        readonly string root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OSS");
        readonly string endpoint;

        /// <summary>
        /// The key pair is ignored, so nothing is signed or checked, unlike the real client, which
        /// signs each request to the endpoint with it.
        /// </summary>
        public OssClient(string endpoint, string accessKeyId, string accessKeySecret)
        {
            this.endpoint = endpoint;
        }

        public Bucket CreateBucket(string bucketName)
        {
            // Only creates a local folder and returns an empty Bucket, whereas the real call
            // creates the bucket on the service.
            Directory.CreateDirectory(Path.Combine(root, bucketName));
            return new Bucket();
        }

        /// <summary>Writes the request's stream from its position to the end, raising StreamTransferProgress per block.</summary>
        public void PutObject(PutObjectRequest request)
        {
            string file = ObjectFile(request.BucketName, request.Key);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            long total = request.Content.Length - request.Content.Position, done = 0;
            var buffer = new byte[81920];
            using (var output = File.Create(file))
            {
                int n;
                while ((n = request.Content.Read(buffer, 0, buffer.Length)) > 0)
                {
                    output.Write(buffer, 0, n);
                    done += n;
                    request.OnProgress(new StreamTransferProgressArgs(done, total));
                }
            }
        }

        public OssObject GetObject(string bucketName, string key)
        {
            string file = ObjectFile(bucketName, key);
            if (!File.Exists(file))
                throw Error("NoSuchKey", "The specified key does not exist.");
            return new OssObject(File.OpenRead(file));
        }

        string ObjectFile(string bucketName, string key)
        {
            string bucket = Path.Combine(root, bucketName);
            if (!Directory.Exists(bucket))
                throw Error("NoSuchBucket", "The specified bucket does not exist.");
            return Path.Combine(bucket, key.Replace('/', Path.DirectorySeparatorChar));
        }

        /// <summary>
        /// The request ID is a random GUID here, whereas the real one comes from the service's
        /// reply.
        /// </summary>
        OssException Error(string code, string message) => new OssException(message, code, Guid.NewGuid().ToString("N"), endpoint);
    }

    public class Bucket
    {
    }

    public class OssObject
    {
        internal OssObject(Stream content)
        {
            Content = content;
        }

        public Stream Content { get; }
    }

    public class PutObjectRequest
    {
        public PutObjectRequest(string bucketName, string key, Stream content)
        {
            BucketName = bucketName;
            Key = key;
            Content = content;
        }

        internal string BucketName { get; }
        internal string Key { get; }
        internal Stream Content { get; }

        public event EventHandler<StreamTransferProgressArgs> StreamTransferProgress;

        internal void OnProgress(StreamTransferProgressArgs args) => StreamTransferProgress?.Invoke(this, args);
    }

    public class StreamTransferProgressArgs : EventArgs
    {
        internal StreamTransferProgressArgs(long transferredBytes, long totalBytes)
        {
            TransferredBytes = transferredBytes;
            TotalBytes = totalBytes;
        }

        public long TransferredBytes { get; }
        public long TotalBytes { get; }
    }
}

namespace Aliyun.OSS.Common
{
    public class OssException : Exception
    {
        internal OssException(string message, string errorCode, string requestId, string hostId) : base(message)
        {
            ErrorCode = errorCode;
            RequestId = requestId;
            HostId = hostId;
        }

        public string ErrorCode { get; }
        public string RequestId { get; }
        public string HostId { get; }
    }
}
