using System.Windows;
using System.Windows.Controls;

namespace ControlServiceUI
{
    /// <summary>
    /// Interaction logic for BrowserWindow.xaml
    /// </summary>
    public partial class BrowserWindow : Window
    {
        /// <summary>
        /// Layout comes from BrowserWindow.xaml, which holds only an empty grid.
        /// </summary>
        public BrowserWindow()
        {
            InitializeComponent();
        }
    }
}
