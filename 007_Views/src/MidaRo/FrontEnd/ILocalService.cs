using System.Linq;
using System.ServiceModel;

namespace MidaRo.FrontEnd
{
    /// <summary>
    /// Defines the communication from the second instance to the main instance
    /// </summary>
    [ServiceContract]
    public interface ILocalService
    {
        /// <summary>
        /// Makes sure the main window will be activated
        /// </summary>
        [OperationContract]
        void Activate();

        /// <summary>
        /// Handles the command line
        /// </summary>
        [OperationContract]
        void HandleCommandLine(string[] arguments);
    }
}
