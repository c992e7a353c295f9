/*
 * Builds two WCF bindings, plain HTTP and TCP, both with size limits raised to int.MaxValue and
 * ten-minute timeouts.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace SollaDex.Common
{
    public class ServiceSetting
    {
        public static Binding GetBinding()
        {
            // TimeSpan(0, 10, 0) means 0 hours, 10 minutes and 0 seconds. BasicHttpBinding carries
            // no session, so contracts marked SessionMode.Required cannot use it.
            BasicHttpBinding bin = new BasicHttpBinding
            {
                MaxBufferSize = int.MaxValue,
                MaxBufferPoolSize = int.MaxValue,
                MaxReceivedMessageSize = int.MaxValue,
                CloseTimeout = new TimeSpan(0, 10, 0),
                OpenTimeout = new TimeSpan(0, 10, 0),
                ReceiveTimeout = new TimeSpan(0, 10, 0),
                SendTimeout = new TimeSpan(0, 10, 0)
            };
            // Reader quotas are set apart from message size; without this line, long strings would
            // still hit the default 8192-character content limit.
            bin.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            return bin;
        }

        public static Binding GetBinding2()
        {
            // MaxBufferSize is left at its default here, unlike in the HTTP binding.
            NetTcpBinding bin = new NetTcpBinding
            {
                MaxBufferPoolSize = int.MaxValue,
                MaxReceivedMessageSize = int.MaxValue,
                CloseTimeout = new TimeSpan(0, 10, 0),
                OpenTimeout = new TimeSpan(0, 10, 0),
                ReceiveTimeout = new TimeSpan(0, 10, 0),
                SendTimeout = new TimeSpan(0, 10, 0),
                Security = { Mode = SecurityMode.None }
            };
            bin.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            return bin;
        }
    }
}
