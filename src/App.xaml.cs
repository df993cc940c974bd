using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Windows;

namespace Renmenia
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // The login cache, the OpenVPN configs and their auth file are written here
            Directory.CreateDirectory(Global.CONF_DIR_NAME);

            // ApiUrls in App.config, when set, replaces the built-in list of API servers
            string apiUrls = ConfigurationManager.AppSettings["ApiUrls"];
            if (!string.IsNullOrWhiteSpace(apiUrls))
                Global.apiURLList = new List<string>(apiUrls.Split(new[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries));

            base.OnStartup(e);
        }
    }
}
