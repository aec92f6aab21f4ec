/*
 * Dialog that tells the user how few photos they added; after it closes, the caller reads
 * isBeginBuildingMosaic to learn which button was chosen.
 */
using System.Windows;
using System.Windows.Controls;


namespace Мозайкер
{
    /// <summary>
    /// Логика взаимодействия для wndYesNo.xaml
    /// </summary>
    public partial class wndYesNo : Window
    {
        /// <summary>
        /// Only the begin button sets this, so any other way of closing leaves it false.
        /// </summary>
        public bool isBeginBuildingMosaic;

        public wndYesNo(int count)
        {
            InitializeComponent();

            tblPhotoCount.Text = "Вы же добавили всего " + count + " фотографий. Этого мало.";
        }

        private void btnBeginBuildMosaic_Click(object sender, RoutedEventArgs e)
        {
            isBeginBuildingMosaic=true;
            Close();
        }

        private void btnAddMorePhotos_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }

}
