/*
 * Prepares the process at startup: makes sure a Logs folder exists under the current working
 * directory, then reads the Language app setting, stores it on AppServer and, if it is non-empty,
 * sets it as the startup thread's UI and formatting culture.
 */
using System;
using System.Configuration;
using System.Threading;
using System.Windows;

namespace PritaLia
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Any error while creating the folder is ignored, so startup goes on without it.
            try
            {
                if (!System.IO.Directory.Exists(System.IO.Directory.GetCurrentDirectory() + @"\Logs\"))
                {
                    System.IO.Directory.CreateDirectory(System.IO.Directory.GetCurrentDirectory() + @"\Logs\");
                }
            }
            catch (Exception)
            {
            }

            string sLanguage = ConfigurationManager.AppSettings["Language"] ?? "";
            AppServer.AppLanguage = sLanguage;

            if (!string.IsNullOrEmpty(AppServer.AppLanguage))
            {
                Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(sLanguage);
                Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(sLanguage);
            }


        }
    }
}
