/*
 * Serializable enum with three choices: both axes, horizontal only or vertical only.
 */
using System;
using System.Windows.Media.Effects;
using System.Windows;

namespace Мозайкер
{
    [Serializable]
    public enum BlurType
    {
        Both,
        HorizontalOnly,
        VerticalOnly
    }

}
