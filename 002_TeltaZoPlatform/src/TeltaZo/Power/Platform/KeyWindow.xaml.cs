using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.ComponentModel;
using ActiproSoftware.Windows.Controls;


namespace TeltaZo.Power.Platform
{
    /// <summary>
    /// Interaction logic for KeyWindow.xaml
    /// </summary>
    public partial class KeyWindow : GlassWindow
    {
        Boolean WindowFaded;

        public KeyWindow ()
        {
            InitializeComponent ();
            WindowFaded = false;
        }

        /// <summary>
        /// used to fade the window before shutting down.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void window_Closing( object sender, CancelEventArgs e )
        {
            // The first close request is cancelled and becomes a one-second fade to transparent;
            // anim_Completed then closes for real.
            if (false == WindowFaded) {
                e.Cancel = true;
                DoubleAnimation anim = new DoubleAnimation ( 0, TimeSpan.FromSeconds ( 1 ) );
                anim.Completed += new EventHandler ( anim_Completed );
                this.BeginAnimation ( Window.OpacityProperty, anim );
            }
        }

        /// <summary>
        /// The fader has completed, so close the window.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void anim_Completed ( object sender, EventArgs e )
        {
            // Must be set before Close so window_Closing lets this second close through; otherwise
            // it cancels again and restarts the fade.
            this.WindowFaded = true;
            this.Close ();
        }
    }
}
