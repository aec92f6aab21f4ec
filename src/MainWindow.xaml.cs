/*
 * Drives a four-step mosaic workflow in a WPF window: pick a background image, add photo sets,
 * build the mosaic, then blend it with the background and save it as PNG. Each step's button and
 * hint are shown or enabled only after the step before it succeeds. Building and blending run on
 * BackgroundWorker threads. While a worker runs, the isInProcessOfBuildingOrStackMosaic flag makes
 * the button handlers ignore clicks. The shared mosaic field carries results from the workers to
 * the UI: a successful build starts a blend at once, and each finished blend is shown in imgMosaic
 * and sized from the scale slider.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;

namespace Мозайкер
{
    public partial class MainWindow : Window
    {
        // Строка, к пути файла выбранной фотографии для фона будущей мозаики
        string pathToBackgroundPhoto = "";
        // Множество строк, содержащих пути к файлам фотографий, из которых состоит будущая мозаика
        List<string> pathToPhotoSet = new List<string>();
        // Будущая мозаика
        MosaicMaker mosaic = new MosaicMaker();
        /// <summary>
        /// Set on the UI thread just before a worker starts and cleared in that worker's completion
        /// handler; every button handler checks it first.
        /// </summary>
        bool isInProcessOfBuildingOrStackMosaic = false;
        /// <summary>
        /// Blend weights passed to DrawStackedPhoto; each slider sets its weight as the slider
        /// value divided by 100, so 50 gives 0.5.
        /// </summary>
        float percentFromPhotoSet = 0.5f;
        float percentFromBackground = 0.5f;


        public MainWindow()
        {
            InitializeComponent();
            // The help pages are HTML files beside the executable, turned into file URIs by
            // prefixing the application's base directory.
            var rightFilePath = "file:///" + AppDomain.CurrentDomain.BaseDirectory + "CommonHelp.htm";
            webCommonHelp.Source = new Uri(rightFilePath);
            rightFilePath = "file:///" + AppDomain.CurrentDomain.BaseDirectory + "ConcreteHelp.htm";
            webConcreteHelp.Source = new Uri(rightFilePath);  
        }

        private void btnLoadBackPhoto_Click(object sender, RoutedEventArgs e)
        {
            if (!isInProcessOfBuildingOrStackMosaic)
            {
                var dialog = new OpenFileDialog();
                dialog.Filter = "Изображения (*.bmp, *.jpg, *.jpeg, *.png)|*.bmp;*.jpg;*.jpeg;*.png";
                // Если файл успешно загружен
                if (dialog.ShowDialog().Value)
                {
                    pathToBackgroundPhoto = dialog.FileName;
                    imgLoadPhotoSet.Visibility = Visibility.Visible;
                    btnLoadPhotoSet.IsEnabled = true;
                    // A new background discards any photos collected so far, so the photo set has
                    // to be chosen again before building.
                    pathToPhotoSet = new List<string>();
                    tblInfoLoadPhoto.Visibility = imgInfoLoadPhoto.Visibility = Visibility.Hidden;
                    tblInfoLoadPhotoSet.Visibility = imgInfoLoadPhotoSet.Visibility = Visibility.Visible;
                }
            }          
        }

        private void btnLoadPhotoSet_Click(object sender, RoutedEventArgs e)
        {
            if (!isInProcessOfBuildingOrStackMosaic)
            {
                var dialog = new OpenFileDialog();
                dialog.Filter = "Изображения (*.bmp, *.jpg, *.jpeg, *.png)|*.bmp;*.jpg;*.jpeg;*.png";
                dialog.Multiselect = true;
                // Если набор файлов был успешно выбран
                if (dialog.ShowDialog().Value)
                {
                    // Selections accumulate: each dialog adds its files to those already chosen,
                    // and a file picked twice is counted twice.
                    pathToPhotoSet.AddRange(dialog.FileNames.ToList());
                    btnLoadPhotoSet.Content = "2. Добавить набор фотографий (уже " + pathToPhotoSet.Count() + " фото)";
                    // The hint for this step stays visible until at least 500 photos are
                    // collected, the same count at which building skips the confirmation dialog.
                    if (pathToPhotoSet.Count() >= 500)
                        tblInfoLoadPhotoSet.Visibility = imgInfoLoadPhotoSet.Visibility = Visibility.Hidden;
                    imgBuildMosaic.Visibility = Visibility.Visible;
                    btnBuildMosaic.IsEnabled = true;
                    tblInfoBuildMosaic.Visibility = imgInfoBuildMosaic.Visibility = Visibility.Visible;
                }
            }
        }

        private void btnBuildMosaic_Click(object sender, RoutedEventArgs e)
        {
            if (!isInProcessOfBuildingOrStackMosaic)
            {
                if (pathToBackgroundPhoto == "" || pathToPhotoSet.Count() == 0)
                {
                    MessageBox.Show("Сперва загрузите фоновое изображение и набор фотографий для мозаики");
                    return;
                }
                // With fewer than 500 photos, the wndYesNo dialog asks first and the build starts
                // only if its isBeginBuildingMosaic flag is set; the else branch starts the build
                // directly.
                if (pathToPhotoSet.Count() < 500)
                {
                    var wndYesNoDialog = new wndYesNo(pathToPhotoSet.Count());
                    wndYesNoDialog.ShowDialog();
                    if (wndYesNoDialog.isBeginBuildingMosaic)
                    {
                        tblWait.Text = "Пожалуйста, подождите, пока мозаика построится. Обычно это занимает от 3 до 20 минут";
                        prbWait.Visibility = tblWait.Visibility = Visibility.Visible;
                        BackgroundWorker buildMosaicWorker = new BackgroundWorker();
                        buildMosaicWorker.RunWorkerCompleted += bwBuildMosaic_RunWorkerCompleted;
                        buildMosaicWorker.DoWork += bwBuildMosaic_DoWork;
                        // The flag is set before RunWorkerAsync, so clicks that arrive while the
                        // worker runs are ignored.
                        isInProcessOfBuildingOrStackMosaic = true;
                        buildMosaicWorker.RunWorkerAsync();
                    }
                }
                else
                {
                    tblWait.Text = "Пожалуйста, подождите, пока мозаика построится. Обычно это занимает от 3 до 20 минут";
                    prbWait.Visibility = tblWait.Visibility = Visibility.Visible;
                    BackgroundWorker buildMosaicWorker = new BackgroundWorker();
                    buildMosaicWorker.RunWorkerCompleted += bwBuildMosaic_RunWorkerCompleted;
                    buildMosaicWorker.DoWork += bwBuildMosaic_DoWork;
                    isInProcessOfBuildingOrStackMosaic = true;
                    buildMosaicWorker.RunWorkerAsync();
                }
            }
        }

        private void bwBuildMosaic_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread. A fresh MosaicMaker replaces the previous one, so from
            // here on the window works only with this build's results.
            mosaic = new MosaicMaker();
            mosaic.BuildMosaic(pathToBackgroundPhoto, pathToPhotoSet, 1f);
        }

        /// <summary>
        /// Runs back on the UI thread. It clears the busy flag, and StackMosaic sets it again for
        /// the blend worker.
        /// </summary>
        private void bwBuildMosaic_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            
            prbWait.Visibility = tblWait.Visibility = Visibility.Hidden;
            isInProcessOfBuildingOrStackMosaic = false;
            // BuildMosaic has already shown why a build failed, so the steps stay where they were.
            if (!mosaic.isMosaicBuilt)
                return;
            imgStackResult.Visibility = Visibility.Visible;
            gbxStackMosaic.IsEnabled = true;
            tblInfoBuildMosaic.Visibility = imgInfoBuildMosaic.Visibility = Visibility.Hidden;
            tblInfoStackMosaic.Visibility = imgInfoStackMosaic.Visibility = Visibility.Visible;
            StackMosaic();
        }

        /// <summary>
        /// Starts the blend worker only when a built mosaic exists; otherwise it just shows a
        /// message. It is called after each successful build and from the blend button.
        /// </summary>
        private void StackMosaic()
        {
            if (mosaic.isMosaicBuilt)
            {
                tblWait.Text = "Подождите немного, пока мозаика складывается...";
                prbWait.Visibility = tblWait.Visibility = Visibility.Visible;
                BackgroundWorker stackMosaicWorker = new BackgroundWorker();
                stackMosaicWorker.RunWorkerCompleted += bwStackMosaic_RunWorkerCompleted;
                stackMosaicWorker.DoWork += bwStackMosaic_DoWork;
                isInProcessOfBuildingOrStackMosaic = true;
                stackMosaicWorker.RunWorkerAsync();            
            }
            else
                MessageBox.Show("Сперва постройте мозаику");
        }

        private void bwStackMosaic_DoWork(object sender, DoWorkEventArgs e)
        {
            // Uses the weights held in the fields at the moment the worker runs.
            mosaic.DrawStackedPhoto(percentFromBackground, percentFromPhotoSet);
        }

        private void bwStackMosaic_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            prbWait.Visibility = tblWait.Visibility = Visibility.Hidden;
            isInProcessOfBuildingOrStackMosaic = false;
            // A failed blend keeps the previous picture and tells why.
            if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message);
                return;
            }
            tblScale.Visibility = slrScale.Visibility = Visibility.Visible;
            // Converts the System.Drawing result to a WPF BitmapImage. It encodes the result as
            // PNG into a memory stream and rewinds the stream to 0 first, because without the
            // rewind BitmapImage would start reading at the end of the stream.
            Func<System.Drawing.Image, BitmapImage> toBitmapImage = (img) =>
            {
                var memory = new MemoryStream();
                img.Save(memory, ImageFormat.Png);
                memory.Position = 0;

                var bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = memory;
                bitmapImage.EndInit();

                return bitmapImage;
            };
            imgMosaic.Source = toBitmapImage(mosaic.stackedMosaicWithBackground);
            imgSave.Visibility = Visibility.Visible;
            btnSaveMosaic.IsEnabled = true;
            tblInfoSaveMosaic.Visibility = imgInfoSaveMosaic.Visibility = Visibility.Visible;
            // Sizes the new picture to the current scale slider value.
            DrawImage();
        }
        private void btnStackMosaic_Click(object sender, RoutedEventArgs e)
        {
            if (!isInProcessOfBuildingOrStackMosaic)
            {
                StackMosaic();
            }
        }

        private void btnSaveMosaic_Click(object sender, RoutedEventArgs e)
        {
            if (!isInProcessOfBuildingOrStackMosaic)
            {
                // Saving needs a finished blend, and the PNG is written from
                // stackedMosaicWithBackground at full size, not from the scaled copy on screen.
                if (mosaic.isStackedMosaicBuilt)
                {
                    var saveFileDialog = new Microsoft.Win32.SaveFileDialog();
                    saveFileDialog.Filter = "*.PNG|*.PNG";
                    if (saveFileDialog.ShowDialog().Value)
                    {
                        using (Stream fw = saveFileDialog.OpenFile())
                            mosaic.stackedMosaicWithBackground.Save(fw, System.Drawing.Imaging.ImageFormat.Png);
                    }
                }
                else
                    MessageBox.Show("Сперва сложите изображение-исходник и мозаику");
            }
        }

        private void slrPercentBackground_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // ValueChanged can fire while the XAML is still loading, before these named elements
            // are assigned, hence the null checks.
            if (slrPercentBackground != null && tblBackgroundPercent != null)
            {
                percentFromBackground = Convert.ToSingle(slrPercentBackground.Value) / 100.0f;
                tblBackgroundPercent.Text = "Фон: " + Math.Round(slrPercentBackground.Value).ToString() + "%";
            }
        }

        private void slrPercentPhotoSet_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (slrPercentPhotoSet != null && tblPhotoSetPercent != null)
            {
                percentFromPhotoSet = Convert.ToSingle(slrPercentPhotoSet.Value) / 100.0f;
                tblPhotoSetPercent.Text = "Фотографии: "+ Math.Round(slrPercentPhotoSet.Value).ToString() + "%";
            }
        }

        private void slrScale_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            DrawImage();          
        }

        /// <summary>
        /// Maps the scale slider to a zoom factor of 1 at 500, rising linearly to 4 at 1000 and
        /// falling linearly to 0.25 at 0. Height is the viewport height times the factor, and width
        /// keeps the image's aspect ratio. Example: a 2000×1000 result, a 600-pixel viewport and
        /// slider 750 give scale 1+3·250/500=2.5, so the image is 1500 high and 3000 wide.
        /// </summary>
        private void DrawImage()
        {
            if (mosaic.isStackedMosaicBuilt)
            {
                float imageScale = (float)mosaic.stackedMosaicWithBackground.Width / mosaic.stackedMosaicWithBackground.Height;
                float scale;
                if (slrScale.Value > 500)
                    scale = 1f + 3f * ((float)slrScale.Value - 500f) / 500f;
                else
                    scale = 1f - 0.75f * (500f - (float)slrScale.Value) / 500f;
                imgMosaic.Height = (float)scvImage.ViewportHeight * scale;
                imgMosaic.Width = (float)scvImage.ViewportHeight * scale * imageScale;
            }
        }
        private void tblTestRestrictions_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var wnd = new wndAboutTestVersion();
            wnd.ShowDialog();
        }

        private void tblBuyFullVersion_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Hands a fixed web address to the shell's default handler.
            Process.Start("http://shop.example/?f=test_prog");
        }

        private void tbAbout_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var wnd = new wndAbout();
            wnd.ShowDialog();
        }
    }
}
