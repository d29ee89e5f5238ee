/*
 * Builds a payload-free GetFeatures request, serialized as three bytes.
 */
namespace ZenraTo.Commands
{
	public class GetFeaturesCommand : DeviceCommand
	{
		public GetFeaturesCommand() : base(CommandCode.GetFeatures, "Get Features")
		{
		}
	}
}
