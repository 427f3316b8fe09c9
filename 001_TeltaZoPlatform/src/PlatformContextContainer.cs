/*
 * Registers itself and a new named context as the global open container and context.
 */
using TeltaZo.Power;

namespace TeltaZo.Platform
{
	[System.Serializable]
	public class PlatformContextContainer : NodeContainer
	{
		public PlatformContextContainer(string name)
		{
			Global.OpenContextContainer = this;
			Global.OpenContext = new PlatformContext(name, this);
		}
    }
}
