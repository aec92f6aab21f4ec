/*
 * Builds a photo mosaic from a background image and a set of photos, then blends that mosaic back
 * over the background. BuildMosaic must run first. It sizes square tiles from the photo count and
 * blurs the background into srcBlurBmp. It reads each photo's average color through a database
 * cache and averages each tile of the blurred background in a brick layout, where odd rows shift
 * right by 0.3 tile. It then fills a photo-by-tile color distance matrix, asks BuilderAccordance
 * for a photo-to-tile map and draws clearMosaicBmp. DrawStackedPhoto then uses clearMosaicBmp,
 * srcBlurBmp, sizeResultPhoto and delta to produce stackedMosaicWithBackground inside a framed
 * caption band, and it can be rerun with other weights.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;
using Color = System.Windows.Media.Color;

namespace Мозайкер
{

    /// <summary>
    /// State is shared between calls through the fields: BuildMosaic fills size, photos, photoPart,
    /// accordance, srcBlurBmp and clearMosaicBmp, and DrawStackedPhoto reads them. Check
    /// isMosaicBuilt before calling DrawStackedPhoto, and isStackedMosaicBuilt before reading its
    /// result.
    /// </summary>
    public class MosaicMaker
    {

        #region Поля

        //Фоновое изображение, размытое
        public Bitmap srcBlurBmp;
        //Чистая мозаика, без фонового изображния
        public Bitmap clearMosaicBmp;
        //Мозаика наложенная фоновое фото сверху
        public Bitmap stackedMosaicWithBackground;

        /// <summary>
        /// Произведено ли наложение чисой мозаики на фоновое изображение???
        /// </summary>
        public bool isStackedMosaicBuilt;

        /// <summary>
        /// Построена ли мозаика???
        /// </summary>
        public bool isMosaicBuilt;

        /// <summary>
        /// Размеры одного фотографии
        /// </summary>
        private System.Windows.Size size;

        /// <summary>
        /// Size of the whole tile field in source pixels: countY tile heights tall and countX + 0.3
        /// tile widths wide, so shifted odd rows fit. DrawStackedPhoto frames it with delta
        /// margins.
        /// </summary>
        private System.Windows.Size sizeResultPhoto;

        //Сдвиг оформления!!!!
        private int delta;

        //Распознанные фотографии
        private List<Photo> photos = new List<Photo>();

        //Кусочки мозаичного фотообоев
        private List<PhotoPart> photoPart = new List<PhotoPart>();

        //Координаты соответсвия :)
        private Dictionary<int, int> accordance = new Dictionary<int, int>();

        #endregion Поля

        #region Функции - Участники

        /// <summary>
        /// 1) готовит типо фоновое изображение;
        /// 2) делит Фоновое изображение на маленькие сегменты;
        /// 3) для каждой такой маленькой части рассчитывает средний цвет;
        /// 4) находит цветовую схожесть между Фоновым изображением и каждым Фото;
        /// 5) построение мозаики:
        /// 5.1) обрезка текущего Фото до размера сегмента
        /// 5.2) рисование текущего фото на сегменте фона (см. п.2)
        /// </summary>
        /// <param name="pathBackground">Путь к фоновому изображению</param>
        /// <param name="pathToPhoto">Пути к фотографиям</param>
        public void BuildMosaic(string pathBackground, List<string> pathToPhoto, float coeffReduction)
        {
            try
            {
                //Кол-во наших фотографий
                int countOfPhoto_real = pathToPhoto.Count();

                //Открываем фоновое фото
                Bitmap srcBmp = new Bitmap(pathBackground);

                //Считаем размер фотографий
                size = CalculateSizeOfPhotos(srcBmp.Width, srcBmp.Height, countOfPhoto_real);

                //Количество фотографий по оси Х и Y
                int countX = (int)(srcBmp.Width / size.Width);
                // Tile counts come from a double quotient truncated to int, so a partial tile at
                // the right or bottom edge is dropped.
                int countY = (int)(srcBmp.Height / size.Height);

                //Проблема в том, что количестов фоток может не совпадать с количествами фотографий..
                int j = 0;
                // Trims the grid until it needs no more tiles than there are photos, removing a
                // column on even passes and a row on odd ones. Example: a 6×5 grid with 28 photos
                // loses one column on the first pass, giving 5×5 = 25, and the loop stops.
                while (countX * countY > countOfPhoto_real)
                {
                    if (j%2 == 0)
                    {
                        countX--;
                    }
                    else
                    {
                        countY--;
                    }
                    j++;
                }

                // Number of tiles actually filled. It is at most the real photo count, so some
                // photos may go unused.
                int countOfPhoto_pseudo = countX * countY;

                //Сдвиг оформления
                delta = (int)Math.Round(((srcBmp.Width + srcBmp.Height + 0f)/2f)*0.01445f);
                //Размер итоговой мозаики
                sizeResultPhoto.Height = countY * size.Height;
                // The width gets 0.3 of an extra tile because odd rows are shifted right by that
                // much. Any fractional remainder raises the width by one pixel rather than cutting
                // it off.
                double preSizeX = (countX + 0.3f) * size.Width;
                sizeResultPhoto.Width = (int)preSizeX;
                if (preSizeX - sizeResultPhoto.Width > 0)
                {
                    sizeResultPhoto.Width++;
                }
                

                //Применим фильтр GaussianBlur для исходного изображения
                int radius = (int)((size.Width + size.Height) / 4);
                // The blur radius is a quarter of the tile's width plus height, so a 200×200 tile
                // gives radius 100 and tile averages come from a heavily smoothed image.
                GaussianBlur gauss = new GaussianBlur(radius);
                // The blurred copy is kept for three later uses: tile averaging, the canvas
                // template in DrawJustMosaic and the backdrop in DrawStackedPhoto. Only the
                // unblurred original is disposed here.
                srcBlurBmp = new Bitmap(gauss.ProcessImage(srcBmp));
                srcBmp.Dispose();

                //Вычислим цвета фотографий...
                CalculateColorIndexOfSourcePhotoSet(pathToPhoto);

                //Вычислим цвета частей исходного фонового фото
                CalculateColorIndexOfPartsOfSourcePhotoAtBackground(countX, countY, srcBlurBmp);

                //Кол-во частей мозаики...
                int countOfPartsInResultImage = countX * countY;

                //Посчитаем корелляцию межжду кусочками фонового изображения и нашим фото...
                float[,] differenceHistogram = GetCorellationBetweenBackPhotoPartsAndSourcePhotos(pathToPhoto, countOfPhoto_pseudo, countOfPartsInResultImage);

                //Построим соответствие
                accordance = BuilderAccordance.FindAccordance(differenceHistogram, countOfPhoto_pseudo, countOfPartsInResultImage);
                
                // Only after a full run does this draw the mosaic and set the flag. Any exception
                // is shown as a message and leaves isMosaicBuilt unchanged.
                DrawJustMosaic(coeffReduction);
                isMosaicBuilt = true;
            }
            catch (Exception e)
            {
                // A failure inside Parallel.For arrives wrapped; its first cause is shown instead.
                System.Windows.MessageBox.Show((e is AggregateException ? e.InnerException : e).Message);
            }
        }

        /// <summary>
        /// Посчитаем корелляцию межжду кусочками фонового изображения и наших фоток...
        /// </summary>
        /// <param name="pathToPhoto">Пути к Фотографиям-клетчаткам</param>
        /// <param name="countOfPhoto_real">Кол-во Формальных фото :)</param>
        /// <param name="countOfPartsInResultImage">Кол-во сегментов нашей будущей мозаики</param>
        /// <returns></returns>
        private float[,] GetCorellationBetweenBackPhotoPartsAndSourcePhotos(List<string> pathToPhoto, int countOfPhoto_real, int countOfPartsInResultImage)
        {
            //Посчитаем корелляцию межжду кусочками...
            float[,] differenceHistogram = new float[pathToPhoto.Count(), countOfPartsInResultImage];
            {
                // Rows follow the order in which photos was filled, and under Parallel.For that
                // need not match pathToPhoto. Columns follow photoPart order. Rows at or past
                // countOfPhoto_real keep the default 0.
                Color srcClr;
                Color clr;
                // Both counts are countX * countY: the first photos go to the tiles, the rest
                // are left out.
                for (int i = 0; i < countOfPhoto_real; i++)
                {
                    for (int y = 0; y < countOfPartsInResultImage; y++)
                    {
                        srcClr = photos[i].color;
                        clr = photoPart[y].color;
                        // Cell [i, y] holds the distance between photo i's average color and tile
                        // y's average color, which is the input BuilderAccordance uses to pair
                        // photos with tiles.
                        float distHist = ColorService.GetDistanceBetweenColors(srcClr, clr);
                        differenceHistogram[i, y] = distHist;
                    }
                }
            }

            return differenceHistogram;
        }

        /// <summary>
        /// 1) Проверим есть ли данное фото в базе данных...
        /// 1.1) Если нет - вычислим его цвет и сохраним в базу...
        /// </summary>
        /// <param name="pathToPhoto"></param>
        private void CalculateColorIndexOfSourcePhotoSet(List<string> pathToPhoto)
        {
            // Opens the color cache store and creates it on first use.
            PhotoColorEntities dbConn = new PhotoColorEntities();
            if (!dbConn.DatabaseExists()) dbConn.CreateDatabase();

            // Every cached row is copied into a detached PhotoIndex before the parallel loop, so
            // worker threads search this in-memory set and never touch dbConn.
            BlockingCollection<PhotoIndex> srcPhotoIndex = new BlockingCollection<PhotoIndex>();
            foreach (var srcPhoto in dbConn.PhotoIndex)
            {
                srcPhotoIndex.Add(new PhotoIndex() { fileName = srcPhoto.fileName, height = srcPhoto.height, width = srcPhoto.width, R = srcPhoto.R, G = srcPhoto.G, B = srcPhoto.B });
            }

            BlockingCollection<Photo> localPhotos = new BlockingCollection<Photo>();
            BlockingCollection<PhotoIndex> photoIndex = new BlockingCollection<PhotoIndex>();

            {
                var options = new ParallelOptions()
                {
                    MaxDegreeOfParallelism = Environment.ProcessorCount
                };

                // Each photo is handled as its own parallel iteration. Results go into
                // BlockingCollection instances, so their order follows completion, not the order
                // of pathToPhoto.
                Parallel.For(0, pathToPhoto.Count, options, i =>
                {
                    string currentUrl = pathToPhoto[i];
                    // The cache key uses the text after the last backslash. With no backslash,
                    // LastIndexOf gives -1 and the whole string is kept. Same-named files of equal
                    // pixel size in different folders therefore share one entry.
                    int slashIndex = currentUrl.LastIndexOf("\\");
                    string fileName = currentUrl.Substring(slashIndex + 1);

                    Bitmap bmp = new Bitmap(currentUrl);
                    //Проверим на наличие такой записи в таблице..
                    PhotoIndex cached = srcPhotoIndex.FirstOrDefault(pii => (pii.fileName == fileName && pii.width == bmp.Width && pii.height == bmp.Height));
                    if (cached != null)
                    {
                        bmp.Dispose();
                        localPhotos.Add(new Photo() { path = currentUrl, color = new Color() { A = 255, R = (byte)cached.R, G = (byte)cached.G, B = (byte)cached.B } });
                    }
                    else
                    {
                        // On a miss, the color is computed from the photo cropped to the current
                        // tile size, and a new cache row is queued for saving.
                        Color clr = ImageService.CalculateColorIndexOfCroppedPhoto(bmp, size);
                        photoIndex.Add(new PhotoIndex() { fileName = fileName, height = bmp.Height, width = bmp.Width, R = clr.R, G = clr.G, B = clr.B });
                        bmp.Dispose();
                        localPhotos.Add(new Photo() { path = currentUrl, color = clr });
                    }

                });

                // The photos of an earlier BuildMosaic are dropped first, so indices refer only to
                // this set.
                photos.Clear();
                foreach (var photo in localPhotos)
                {
                    photos.Add(new Photo() { path = photo.path, color = photo.color });
                }
                // New rows get fresh GUID ids and are written in a single SaveChanges after all
                // threads have finished. An exception in the loop skips saving entirely.
                foreach (var photoIndexW in photoIndex)
                {
                    photoIndexW.id = Guid.NewGuid();
                    dbConn.PhotoIndex.AddObject(photoIndexW);
                }
                dbConn.SaveChanges();
                dbConn.Dispose();
            }
        }

        /// <summary>
        /// Вычисляет цвета фрагментов фонового фото
        /// </summary>
        /// <param name="countX"></param>
        /// <param name="countY"></param>
        /// <param name="srcBmp"></param>
        private void CalculateColorIndexOfPartsOfSourcePhotoAtBackground(int countX, int countY, Bitmap srcBmp)
        {
            //Копируем изображение и получаем байты...
            Bitmap srcBlurredBmp = new Bitmap(srcBmp);
            //Читаем фоновое фото(блюр)
            System.Drawing.Imaging.BitmapData srcBlurredBmpData = srcBlurredBmp.LockBits(new System.Drawing.Rectangle(0, 0, srcBlurredBmp.Width, srcBlurredBmp.Height),
                                                               ImageLockMode.ReadWrite, srcBlurredBmp.PixelFormat);

            // Alpha test: OR-ing in the Alpha bit leaves the format unchanged only when it already
            // has that bit. Such formats are read as 4 bytes per pixel and all others as 3.
            bool isAlpha = srcBlurredBmp.PixelFormat == (srcBlurredBmp.PixelFormat | PixelFormat.Alpha);
            int srcK = 3;
            if (isAlpha)
                srcK = 4;

            int srcBytesCount = srcBlurredBmp.Width * srcBlurredBmp.Height * srcK;
            byte[] srcBytes = new byte[srcBytesCount];
            IntPtr srcBlurredBmpScan0 = srcBlurredBmpData.Scan0;

            // The locked pixels are copied into a managed array, so the parallel workers read
            // plain bytes.
            Marshal.Copy(srcBlurredBmpScan0, srcBytes, 0, srcBytes.Length);
            //Положим в коллекцию...
            BlockingCollection<PhotoPart> localPhotoParts = new BlockingCollection<PhotoPart>();
            var options = new ParallelOptions()
            {
                MaxDegreeOfParallelism = Environment.ProcessorCount
            };

            // One worker handles each tile row. Rows finish in any order, so photoPart ends up
            // unordered, and each part carries its own rect for drawing.
            Parallel.For(0, countY, options, i =>
            {
                for (Int32 x = 0; x < countX; x++)
                {
                    //Рассчитака смещения((:]
                    Int32 yOffset = (Int32)(i * size.Height);
                    Int32 xOffset = (Int32)(x * size.Width);
                    // Brick layout: odd rows start 0.3 tile further right. With 200-pixel tiles,
                    // an odd row's first tile begins at x = 60.
                    if (i % 2 != 0)
                    {
                        xOffset += (Int32)(0.3f * size.Width);
                    }

                    Rect currentPartBmp = new Rect(xOffset, yOffset, size.Width, size.Height);
                    Int32 sumR = 0, sumG = 0, sumB = 0;
                    //Цикл усреднения цветов...
                    // A shifted tile may reach past the picture; only the pixels inside it are read.
                    Int32 right = Math.Min((Int32)currentPartBmp.Right, srcBlurredBmp.Width);
                    Int32 bottom = Math.Min((Int32)currentPartBmp.Bottom, srcBlurredBmp.Height);
                    for (int Y = (Int32)currentPartBmp.Y; Y < bottom; Y++)
                    {
                        for (Int32 X = (Int32)currentPartBmp.X; X < right; X++)
                        {
                            try
                            {
                                // Byte offset of pixel (X, Y): rows lie Stride bytes apart and
                                // pixels srcK bytes apart. GDI+ stores channels as B, G, R, which
                                // is why B is read first.
                                Int32 num = (Y * srcBlurredBmpData.Stride) +
                                              (X * srcK);

                                sumB += srcBytes[num];
                                sumG += srcBytes[num + 1];
                                sumR += srcBytes[num + 2];
                            }
                            catch
                            {

                            }
                        }
                    }
                    // The divisor is the number of pixels read.
                    Int32 count = (right - (Int32)currentPartBmp.X) * (bottom - (Int32)currentPartBmp.Y);
                    // Channel averages are rounded to the nearest byte. For example, a red sum of
                    // 10,070 over 100 pixels gives 100.7 and becomes 101.
                    byte R = (Byte)(Math.Round((sumR + 0f) / (count + 0f)));
                    byte G = (Byte)(Math.Round((sumG + 0f) / (count + 0f)));
                    byte B = (Byte)(Math.Round((sumB + 0f) / (count + 0f)));

                    Color clr = new Color() { R = R, G = G, B = B };
                    localPhotoParts.Add(new PhotoPart() { rect = currentPartBmp, color = clr });
                }
            });

            // The unchanged bytes are written back before unlocking, and the copy is then
            // disposed. Because only the copy was locked, the caller's bitmap is never locked.
            Marshal.Copy(srcBytes, 0, srcBlurredBmpScan0, srcBytes.Length);
            srcBlurredBmp.UnlockBits(srcBlurredBmpData);
            srcBlurredBmp.Dispose();

            //Наконец-то загналяба..
            photoPart.Clear();
            foreach (var part in localPhotoParts)
            {
                photoPart.Add(new PhotoPart() { color = part.color, rect = part.rect });
            }
        }

        /// <summary>
        /// Сборка задника, без Фотографии... т.е. "голая" мозаика
        /// </summary>
        private void DrawJustMosaic(float coeffReduction)
        {
            // The canvas copies srcBlurBmp only for its size and format and is painted black at
            // once. Uncovered areas stay black, such as the 0.3-tile strip at the left of odd
            // rows.
            Bitmap tmpBmp = new Bitmap(srcBlurBmp);
            System.Drawing.Graphics graph = System.Drawing.Graphics.FromImage(tmpBmp);
            graph.FillRectangle(System.Drawing.Brushes.Black, 0, 0, tmpBmp.Width, tmpBmp.Height);

            // Tile size after scaling by coeffReduction: 200-pixel tiles with 0.5 are drawn
            // 100×100.
            int widthPhoto = (int)Math.Round(size.Width * coeffReduction);
            int heightPhoto = (int)Math.Round(size.Height * coeffReduction);

            // Each pair maps a photo index in photos to a tile index in photoPart.
            foreach (KeyValuePair<int, int> pair in accordance)
            {
                int numberOfPhoto = pair.Key;
                int numberOfPart = pair.Value;

                string path = photos[numberOfPhoto].path;
                Bitmap bmp = new Bitmap(path);
                Bitmap croppedBmp = new Bitmap(widthPhoto, heightPhoto);

                // The scale factor that makes the photo cover the whole tile is the smaller of the
                // two ratios. An 800×600 photo going into 100×100 gives ratios 8 and 6, so it is
                // scaled by 6 to 133×100.
                float coefWiHe = Math.Min((bmp.Width + 0f) / (widthPhoto + 0f), (bmp.Height + 0f) / (heightPhoto + 0f));

                int widthTemp = (int)Math.Round(bmp.Width / coefWiHe);
                int heightTemp = (int)Math.Round(bmp.Height / coefWiHe);

                // Centers the scaled photo. In that example deltaX = 16, so the photo is drawn
                // from x = -16, and croppedBmp's edges cut off 16 pixels on the left and 17 on the
                // right.
                int deltaX = (widthTemp - widthPhoto) / 2;
                int deltaY = (heightTemp - heightPhoto) / 2;

                System.Drawing.Rectangle rect = new System.Drawing.Rectangle() { X = -deltaX, Y = -deltaY, Width = widthTemp, Height = heightTemp };
                System.Drawing.Graphics graph2 = System.Drawing.Graphics.FromImage(croppedBmp);
                graph2.DrawImage(bmp, rect);

                // The tile's rect is scaled by the same coeffReduction and truncated to int, while
                // the canvas keeps the full size of srcBlurBmp.
                Rect destRect = photoPart[numberOfPart].rect;
                destRect.X *= coeffReduction;
                destRect.Y *= coeffReduction;
                destRect.Width *= coeffReduction;
                destRect.Height *= coeffReduction;
                try
                {
                    graph.DrawImage(croppedBmp, new System.Drawing.Rectangle((Int32)destRect.X, (Int32)destRect.Y, (Int32)destRect.Width, (Int32)destRect.Height));
                }
                catch { }
                graph2.Dispose();
                bmp.Dispose();
                croppedBmp.Dispose();
            }

            graph.Dispose();
            // The finished canvas becomes clearMosaicBmp, which DrawStackedPhoto reads.
            clearMosaicBmp = tmpBmp;
        }

        /// <summary>
        /// Uses clearMosaicBmp, srcBlurBmp, sizeResultPhoto and delta from BuildMosaic.
        /// clearMosaicBmp is locked and its bytes are restored unchanged, so the method can be
        /// rerun with other weights without rebuilding.
        /// </summary>
        public void DrawStackedPhoto(float kfBackgroundPhoto, float kfMosaic)
        {

            //Мы накладываем мозаику на фон -> что вызывает наложение фрагментов на фрагменты... нам следует это учесть !!!
            // Each output channel is background*kfBackgroundPhoto + mosaic*kfMosaic, capped at
            // 255. With 0.5 and 0.7, 200 and 100 give 170.

            Int32 width = clearMosaicBmp.Width;
            Int32 height = clearMosaicBmp.Height;

            //Считываем чистую мозаику...
            BitmapData clearMosaicData = clearMosaicBmp.LockBits(new Rectangle(0, 0, width, height),
                                                               ImageLockMode.ReadWrite, clearMosaicBmp.PixelFormat);

            // Same alpha-bit test as for the background tiles: 4 bytes per pixel with alpha, 3
            // without.
            bool clearMosaicIsAlpha = clearMosaicBmp.PixelFormat == (clearMosaicBmp.PixelFormat | PixelFormat.Alpha);
            UInt16 clearMosaicK = 3;
            if (clearMosaicIsAlpha)
                clearMosaicK = 4;

            Int64 clearMosaicCount = clearMosaicBmp.Width * clearMosaicBmp.Height * clearMosaicK;
            Byte[] clearMosaicBytes = new Byte[clearMosaicCount];
            IntPtr clearMosaicScan0 = clearMosaicData.Scan0;
            // The mosaic's pixels are copied out once; the blend loop only reads them.
            Marshal.Copy(clearMosaicScan0, clearMosaicBytes, 0, clearMosaicBytes.Length);

            Int32 Y, X;

            // The canvas adds delta on the left and right, 3·delta on top for the caption band and
            // delta at the bottom. delta is round(average of the source's width and height ×
            // 0.01445), so a 1200×800 source gives 14, and the canvas is then 28 pixels wider and
            // 56 taller than sizeResultPhoto.
            Bitmap stackedMosaicWithBackgroundTemp = new Bitmap((int)sizeResultPhoto.Width+delta*2, (int)sizeResultPhoto.Height+delta*4);
            Graphics graphBMP = Graphics.FromImage(stackedMosaicWithBackgroundTemp);
            graphBMP.FillRectangle(System.Drawing.Brushes.White, new System.Drawing.Rectangle(0, 0, stackedMosaicWithBackgroundTemp.Width, stackedMosaicWithBackgroundTemp.Height));
            // The background goes in at its own pixel size at (delta, 3·delta), clipped to
            // sizeResultPhoto. That is the same offset the blend loop subtracts to find the
            // matching mosaic pixel.
            graphBMP.DrawImageUnscaledAndClipped(srcBlurBmp, new System.Drawing.Rectangle(delta, delta*3, (int)sizeResultPhoto.Width, (int)sizeResultPhoto.Height));
            graphBMP.Dispose();

            width = stackedMosaicWithBackgroundTemp.Width;
            height = stackedMosaicWithBackgroundTemp.Height;

            //Считываем фоновое фото...
            BitmapData stackedMosaicWithBackgroundData = stackedMosaicWithBackgroundTemp.LockBits(new Rectangle(0, 0, width, height),
                                                               ImageLockMode.ReadWrite, stackedMosaicWithBackgroundTemp.PixelFormat);

            bool stackedMosaicWithBackgroundIsAlpha = stackedMosaicWithBackgroundTemp.PixelFormat == (stackedMosaicWithBackgroundTemp.PixelFormat | PixelFormat.Alpha);
            UInt16 stackedMosaicWithBackgroundK = 3;
            if (stackedMosaicWithBackgroundIsAlpha)
                stackedMosaicWithBackgroundK = 4;

            Int64 stackedMosaicWithBackgroundCount = stackedMosaicWithBackgroundTemp.Width * stackedMosaicWithBackgroundTemp.Height * stackedMosaicWithBackgroundK;
            Byte[] stackedMosaicWithBackgroundBytes = new Byte[stackedMosaicWithBackgroundCount];
            IntPtr stackedMosaicWithBackgroundScan0 = stackedMosaicWithBackgroundData.Scan0;
            Marshal.Copy(stackedMosaicWithBackgroundScan0, stackedMosaicWithBackgroundBytes, 0, stackedMosaicWithBackgroundBytes.Length);

            try
            {
                // The blend covers rows from 3·delta up to the height minus delta minus 1, and
                // columns from delta up to the width minus delta. Mosaic coordinates are these
                // values minus (delta, 3·delta), each read with the mosaic's own stride.
                for (Y = 3 * delta; Y < (stackedMosaicWithBackgroundTemp.Height - 1 - delta); Y++)
                {
                    for (X = delta; X < (stackedMosaicWithBackgroundTemp.Width - delta); X++)
                    {
                        Int32 backSmallerIndex = Y * stackedMosaicWithBackgroundData.Stride + X * stackedMosaicWithBackgroundK;
                        Int32 clearMosaicIndex = (Y - 3 * delta) * clearMosaicData.Stride + (X - delta) * clearMosaicK;


                        int stackedCurClrB = (int)Math.Round(stackedMosaicWithBackgroundBytes[backSmallerIndex] * kfBackgroundPhoto + clearMosaicBytes[clearMosaicIndex] * kfMosaic);
                        int stackedCurClrG = (int)Math.Round(stackedMosaicWithBackgroundBytes[backSmallerIndex + 1] * kfBackgroundPhoto + clearMosaicBytes[clearMosaicIndex + 1] * kfMosaic);
                        int stackedCurClrR = (int)Math.Round(stackedMosaicWithBackgroundBytes[backSmallerIndex + 2] * kfBackgroundPhoto + clearMosaicBytes[clearMosaicIndex + 2] * kfMosaic);

                        if (stackedCurClrR > 255)
                            stackedCurClrR = 255;
                        if (stackedCurClrG > 255)
                            stackedCurClrG = 255;
                        if (stackedCurClrB > 255)
                            stackedCurClrB = 255;

                        stackedMosaicWithBackgroundBytes[backSmallerIndex] = (byte)stackedCurClrB;
                        stackedMosaicWithBackgroundBytes[backSmallerIndex + 1] = (byte)stackedCurClrG;
                        stackedMosaicWithBackgroundBytes[backSmallerIndex + 2] = (byte)stackedCurClrR;

                        // In 4-byte formats each blended pixel is made fully opaque.
                        if (stackedMosaicWithBackgroundK == 4)
                        {
                            stackedMosaicWithBackgroundBytes[backSmallerIndex + 3] = 255;
                        }
                    }
                }
            }
            catch
            {
            }

            // The blended bytes are written back into the canvas. The mosaic's bytes go back
            // unchanged, so clearMosaicBmp stays as it was.
            Marshal.Copy(stackedMosaicWithBackgroundBytes, 0, stackedMosaicWithBackgroundScan0, stackedMosaicWithBackgroundBytes.Length);
            stackedMosaicWithBackgroundTemp.UnlockBits(stackedMosaicWithBackgroundData);
            Marshal.Copy(clearMosaicBytes, 0, clearMosaicScan0, clearMosaicBytes.Length);
            clearMosaicBmp.UnlockBits(clearMosaicData);

            graphBMP = Graphics.FromImage(stackedMosaicWithBackgroundTemp);
            // The icon is loaded from the Images folder under the application's base directory and
            // drawn as a 3·delta square in the top band.
            Icon icon = new Icon(System.AppDomain.CurrentDomain.BaseDirectory + "Images/лого2.ico");
            graphBMP.DrawIcon(icon, new System.Drawing.Rectangle(delta, 0, delta*3, delta*3));
            icon.Dispose();
            // Caption font sizes and positions are multiples of delta, so the band's text scales
            // with the source image.
            System.Drawing.Font drawFont = new System.Drawing.Font("Tahoma", delta, System.Drawing.FontStyle.Regular);
            graphBMP.DrawString("Фотомозаика составлена", drawFont, System.Drawing.Brushes.Black, new PointF(0.8333f*delta + 4*delta, -0.06667f*delta));
            graphBMP.DrawString("в программе", drawFont, System.Drawing.Brushes.Black, new PointF(8.44f*delta + 4*delta, delta*1.11111f));
            drawFont.Dispose();
            drawFont = new System.Drawing.Font("Tahoma", 1.333f*delta, System.Drawing.FontStyle.Bold);
            graphBMP.DrawString("\"Мозайкер\"", drawFont, System.Drawing.Brushes.Black, new PointF(17.844f*delta + 4*delta, 0.16667f*delta));
            drawFont.Dispose();
            drawFont = new System.Drawing.Font("Tahoma", 0.889f*delta, System.Drawing.FontStyle.Italic);
            graphBMP.DrawString("(mosaic-shop.example)", drawFont, System.Drawing.Brushes.Black, new PointF(30f * delta + 4 * delta, 0.6667f*delta));
            drawFont.Dispose();

            // Three large lines of text run across the whole picture at a quarter, a half and
            // three quarters of its height, in a font 1/25 of the canvas width.
            drawFont = new System.Drawing.Font("Tahoma", stackedMosaicWithBackgroundTemp.Width / 25f, System.Drawing.FontStyle.Regular);
            graphBMP.DrawString("Это программа 'Мозайкер' :)", drawFont, System.Drawing.Brushes.LimeGreen, new PointF(1.3f * delta, stackedMosaicWithBackgroundTemp.Height / 4f));
            graphBMP.DrawString("Вы используете её тестовую версию", drawFont, System.Drawing.Brushes.LimeGreen, new PointF(1.3f * delta, stackedMosaicWithBackgroundTemp.Height / 2f));
            graphBMP.DrawString("Сайт: mosaic-shop.example", drawFont, System.Drawing.Brushes.LimeGreen, new PointF(1.3f * delta, stackedMosaicWithBackgroundTemp.Height * 3f / 4f));
            drawFont.Dispose();
            graphBMP.Dispose();

            // The result is copied into a new bitmap and the temporary one is disposed. The field
            // holds the only live reference. The previous result is kept until now, so a failed
            // blend leaves it whole.
            if (stackedMosaicWithBackground != null)
                stackedMosaicWithBackground.Dispose(); //Удаляем предыдущее...
            stackedMosaicWithBackground = new Bitmap(stackedMosaicWithBackgroundTemp);
            stackedMosaicWithBackgroundTemp.Dispose();
            isStackedMosaicBuilt = true;
        }
        #endregion Функции - Участники

        #region Функции - Вспомогательные

        /// <summary>
        /// Посчитаем размер фотографии...
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="countPhoto"></param>
        /// <returns></returns>
        private System.Windows.Size CalculateSizeOfPhotos(Int32 width, Int32 height, Int32 countPhoto)
        {
            // Side of a square tile that splits the picture's area into countPhoto equal squares.
            // For example, sqrt(1200·800 / 24) = 200.
            float preferredSizeOfPhotoByWidth = (float)(Math.Sqrt(((width * height) + 0f) / (countPhoto + 0f)));
            float countWidthPhoto = (width + 0f) / preferredSizeOfPhotoByWidth;

            // Dividing the width by (width / side) gives the side back, so both results equal the
            // same root up to float rounding, and the tile is square.
            float trueSizeOfPhotoByWidth = (width + 0f) / (countWidthPhoto + 0f);


            float preferredSizeOfPhotoByHeight = (float)(Math.Sqrt(((width * height) + 0f) / (countPhoto + 0f)));
            float countHeightPhoto = (height + 0f) / preferredSizeOfPhotoByHeight;

            float trueSizeOfPhotoByHeight = (height + 0f) / (countHeightPhoto + 0f);

            // Truncating to int can only shrink the tile, so BuildMosaic's grid may then hold more
            // tiles than there are photos, which its trimming loop handles.
            return new System.Windows.Size((int)trueSizeOfPhotoByWidth, (int)trueSizeOfPhotoByHeight);
        }

        #endregion Функции - Вспомогательные
    }
}
