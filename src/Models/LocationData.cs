/*
 * Plain data record for one server location: its id, name, address, flag and load URLs,
 * configuration text, and string fields for test results, visibility and ping status that the UI
 * binds to. LocationDB keeps a list of these and matches FlagURL to return ImageData.
 * ManageConnection uses Location_Id to name the location's configuration file and FlagURL to load
 * the flag of the selected location.
 */
using FontAwesome.WPF;
using Renmenia.Models;
using Renmenia.ViewModels;
using System.IO.Compression;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Timers;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Renmenia.Models
{
	public class LocationData
	{
        public int Location_Id { get; set; }
        public string Location { get; set; }
        public string IP { get; set; }
        public string FlagURL { get; set; }
        public string BurdenURL { get; set; }
        public string ConfContent { get; set; }
        public string Area { get; set; }
        public string Net { get; set; }
        public string Tls { get; set; }
        public string ConfigTest { get; set; }
        public string ServerTest { get; set; }
        public long Ping { get; set; }
        public string StatusVisibility { get; set; }
        public string AvailableVisibility { get; set; }
        public string PingStatus { get; set; }
        public string PingStatusStyle { get; set; }
        public BitmapImage ImageData { get; set; }
	}
}
