/*
 * Has no logic; InitializeComponent loads the layout declared in its XAML.
 */
using System.Windows.Controls;

namespace PritaLia.WpfControls
{
    /// <summary>
    /// 加载中遮罩，通过Visibility显示或隐藏
    /// </summary>
    public partial class LoadingControl : UserControl
    {
        public LoadingControl()
        {
            InitializeComponent();
        }
    }
}
