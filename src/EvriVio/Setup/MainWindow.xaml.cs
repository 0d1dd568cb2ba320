using System.Windows;

namespace EvriVio.Setup
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            // SelfMessageBox centres on the active window.
            App.ActiveWindow = this;
        }
    }
}
