/*
 * WPF window whose only behaviour is to pass a fixed web address to Process.Start when a text
 * block is clicked.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Мозайкер
{
    /// <summary>
    /// Логика взаимодействия для wndAboutTestVersion.xaml
    /// </summary>
    public partial class wndAboutTestVersion : Window
    {
        public wndAboutTestVersion()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs when the left mouse button is released, so pressing elsewhere and releasing here
        /// also triggers it.
        /// </summary>
        private void tblBuyFullVersion_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start("http://vendor-site.example/?f=test_prog");
        }    
    }
}
