/*
 * Holds no state; it has only a parameterless constructor.
 */
namespace TeltaZo.Platform
{
	public class Recorder
	{
		public Recorder ( )
		{
		}
	}
}
