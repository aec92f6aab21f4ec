using System.Windows.Media;

namespace Мозайкер
{
    /// <summary>
    /// Data for one photo in the set, linked to its file by path and summarised by the averaged
    /// colour used for matching.
    /// </summary>
    public class Photo
    {
        //Путь к файлу с фотографией
        public string path;
        // Усредненный цвет для данной фотографии
        public Color color;
    }
}
