/*
 * Sends the EnableFeature code with the key's GetBytes result as the payload.
 */
using Cyreza.CyrezaLib;
namespace ZenraTo.Commands
{
    public class EnableFeatureCommand : DeviceCommand
    {
        public EnableFeatureCommand(Int128 key)
            : base(CommandCode.EnableFeature, "Enable Feature")
        {
            Data = key.GetBytes();
        }
    }
}
