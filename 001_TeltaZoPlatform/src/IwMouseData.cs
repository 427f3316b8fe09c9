/*
 * Packs a WPF mouse or wheel event into integer coordinates relative to the sender, the three
 * button states and the source event, for passing to input handlers.
 */
using System.Windows;
using System.Windows.Input;

namespace TeltaZo.Platform
{
        /// <summary>
        /// Mouse data from wx structured to be in a form that 
        /// is convenient for passing to the input node functions.
        /// </summary>
        public class IwMouseData
        {
			public int X { get; private set; }
            public int Y { get; private set; }
            public bool LeftButton { get; set; }
            public bool RightButton { get; set; }
            public bool MiddleButton { get; set; }

	        public MouseEventArgs Event { get; private set; }

	        public MouseWheelEventArgs wheelEvent { get; private set; }

            /// <summary>
            /// Builds synthetic data from coordinates alone, with no buttons pressed and both event
            /// properties null.
            /// </summary>
            public IwMouseData(int x, int y)
            {
                LeftButton = false;
                RightButton = false;
                MiddleButton = false;
                X = x;
                Y = y;
            }

            public IwMouseData(object inSender, MouseEventArgs inArgs)
            {
				Event = inArgs;
				LeftButton = (inArgs.LeftButton == MouseButtonState.Pressed);
				RightButton = (inArgs.RightButton == MouseButtonState.Pressed);
				MiddleButton = (inArgs.MiddleButton == MouseButtonState.Pressed);

				var senderElement = inSender as IInputElement;

	            Point point = inArgs.GetPosition(senderElement);

				// Casting truncates toward zero, so a position of 12.7 becomes 12.
				X =  (int)point.X;
				Y = (int)point.Y;
            }

			/// <summary>
			/// Wheel data leaves the button flags false and Event null, and sets only wheelEvent.
			/// </summary>
			public IwMouseData(object inSender, MouseWheelEventArgs inArgs)
			{
				wheelEvent = inArgs;

				var senderElement = inSender as IInputElement;

				Point point = inArgs.GetPosition(senderElement);

				X = (int)point.X;
				Y = (int)point.Y;
			}
        }
}
