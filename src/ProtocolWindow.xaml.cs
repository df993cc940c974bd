using System.ComponentModel;
using System.Windows;

namespace Renmenia
{
    /// <summary>
    /// Interaction logic for ProtocolWindow.xaml
    /// </summary>
    public partial class ProtocolWindow : Window
    {
        public ProtocolWindow()
        {
            InitializeComponent();
            this.Title = Global.GetTitle();
            DataContext = Global.FilteredListviewModel;

            // User level 1 may use both protocols, 2 only V2Ray, 3 only OpenVPN
            V2RayOption.IsEnabled = Global.UserLevel != 3;
            OpenVPNOption.IsEnabled = Global.UserLevel != 2;
            V2RayOption.IsChecked = Global.VPN_PROTOCOL == Global.PROTOCOL_V2RAY;
            OpenVPNOption.IsChecked = Global.VPN_PROTOCOL == Global.PROTOCOL_OPENVPN;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            this.Hide();
        }

        private void V2Ray_Checked(object sender, RoutedEventArgs e)
        {
            Global.VPN_PROTOCOL = Global.PROTOCOL_V2RAY;
        }

        private void OpenVPN_Checked(object sender, RoutedEventArgs e)
        {
            Global.VPN_PROTOCOL = Global.PROTOCOL_OPENVPN;
        }
    }
}
