// Stand-in for the app server's version contract, as the installer's IVersionService calls it.
using System;
using System.ServiceModel;

namespace AppServer
{
    [ServiceContract]
    public interface IVersionService
    {
        [OperationContract]
        Version Fetch();
    }
}
