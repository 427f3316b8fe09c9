/*
 * Radio button that marks itself checked from its click handler. The constructor first builds an
 * automation peer and stores its Invoke pattern provider, then loads the markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation.Provider;
using System.Windows.Automation.Peers;

namespace TeltaZo.Platform
{
    public partial class VPGARadioButton : RadioButton
    {
        IInvokeProvider m_invoker = null;

        public VPGARadioButton()
        {
            RadioButtonAutomationPeer peer = new RadioButtonAutomationPeer(this);
            m_invoker = peer.GetPattern(PatternInterface.Invoke) as IInvokeProvider;

            InitializeComponent();
        }

        // Handles a click on the RadioButton.
        public void ToggleButton_Click(object sender, RoutedEventArgs e) {
            // Assigning true rather than toggling leaves an already checked button checked.
            IsChecked = true;
        }
    }
}
