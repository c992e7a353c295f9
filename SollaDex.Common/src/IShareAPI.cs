/*
 * A WCF service contract with one operation, Test, which takes and returns nothing.
 */
using System.ServiceModel;

namespace SollaDex.Common
{
    [ServiceContract]
    public interface IShareAPI
    {
        [OperationContract]
        void Test();
    }
}
