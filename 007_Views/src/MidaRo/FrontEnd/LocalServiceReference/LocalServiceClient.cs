using System.ServiceModel;
using System.CodeDom.Compiler;
using System.Diagnostics;

namespace MidaRo.FrontEnd.LocalServiceReference
{
    [DebuggerStepThrough]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class LocalServiceClient : ClientBase<ILocalService>, ILocalService
    {
        public void Activate()
        {
            Channel.Activate();
        }

        public void HandleCommandLine(string[] arguments)
        {
            Channel.HandleCommandLine(arguments);
        }
    }
}
