using System;
using System.ServiceModel;

namespace Renrenex.InFlow.InstallerUI.ViewModels
{
    /// <summary>
    /// Service to route requests for version information from the clients.
    /// </summary>
    [ServiceContract]
    public interface IVersionService
    {
        /// <summary>
        /// Method to request the current server version.
        /// </summary>
        /// <param name="callback">
        /// Callback handler to be called when the version information has been retrieved.
        /// </param>
        /// <param name="state">
        /// Informational object to be used for synchronisation.
        /// </param>
        /// <returns>
        /// Async operation that can be used for synchronisation.
        /// </returns>
        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginFetch(AsyncCallback callback, Object state);

        /// <summary>
        /// Gets the retrieved version information.
        /// </summary>
        /// <param name="asyncResult">
        /// The async operation that can be used for synchronisation
        /// </param>
        /// <returns>
        /// The retrieved server version.
        /// </returns>
        Version EndFetch(IAsyncResult asyncResult);
    }
}
