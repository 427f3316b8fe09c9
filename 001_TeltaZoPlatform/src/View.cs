/*
 * Serializable Node that only forwards its container to the base constructor.
 */
using System;
using TeltaZo.Power;

namespace TeltaZo.Platform
{
	[Serializable]
	internal class View : Node
	{
		public View ( NodeContainer container )
			: base ( container )
		{
		}
	}
}
