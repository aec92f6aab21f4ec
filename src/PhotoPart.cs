/*
 * Pairs a rectangle with a colour in two public fields.
 */
using System.Windows;
using System.Windows.Media;

namespace Мозайкер
{
    public class PhotoPart
    {
        public Rect rect;
        
        public Color color;
    }
}
