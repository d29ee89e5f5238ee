/*
 * Adds a constructor that builds the WCF client from a caller-supplied binding and endpoint
 * address.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace MidaRo.FrontEnd.LocalServiceReference
{
    public partial class LocalServiceClient
    {
        public LocalServiceClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }
    }
}
