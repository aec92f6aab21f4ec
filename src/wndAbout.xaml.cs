/*
 * Code-behind for an about window whose two clickable text elements hand a site address and a
 * mailto link to the shell, which opens them in the default handler.
 */
using System.Windows;
using System.Windows.Input;

namespace Мозайкер
{
    public partial class wndAbout : Window
    {
        public wndAbout()
        {
            InitializeComponent();
        }

        private void tblSite_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start("http://product-site.example/?f=prog");
        }

        private void tblMail_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The mailto query pre-fills the subject line, so the mail client opens a ready draft.
            System.Diagnostics.Process.Start("mailto:support@product-site.example?subject=Программа 'Мозайкер' - вопрос из программы");
        }
    }
}
