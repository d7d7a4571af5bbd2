/*
 * Shows a short message in a borderless, topmost window that does not take focus. The window is
 * centred on the application's main window when there is one, and on the screen otherwise. Show
 * opens the window and starts a DispatcherTimer that closes it after 2 seconds. DispatcherTimer
 * runs on the calling thread's dispatcher, so Show must be called on the UI thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace PritaLia.WpfControls
{
    /// <summary>
    /// 提示消息：显示一条短消息，不阻塞，数秒后自动关闭
    /// </summary>
    public class ToastWin : Window
    {
        private ToastWin(string message)
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;
            ShowInTaskbar = false;
            Topmost = true;
            ShowActivated = false;
            Background = new SolidColorBrush(Color.FromArgb(0xE0, 0x30, 0x30, 0x30));
            Content = new TextBlock { Text = message, Foreground = Brushes.White, Margin = new Thickness(20, 12, 20, 12), FontSize = 14 };
            Owner = Application.Current != null ? Application.Current.MainWindow : null;
            WindowStartupLocation = Owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
        }

        public static void Show(string message)
        {
            var toast = new ToastWin(message);
            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
            timer.Tick += (s, e) =>
            {
                // The timer is stopped first, so Tick fires only once and Close runs once.
                timer.Stop();
                toast.Close();
            };
            toast.Show();
            timer.Start();
        }
    }
}
