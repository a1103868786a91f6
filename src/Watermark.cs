/*
 * Holds the settings for one watermark as a mutable class with public setters, along with the
 * nested enums its properties use. Nothing is validated, so a new instance keeps the language
 * defaults: null strings, zero numbers and the first member of each enum.
 */
using System;
using System.Windows.Media;

namespace uMark_Video
{
    public class Watermark
    {
        public string WatermarkText { get; set; }
        public string WatermarkImage { get; set; }
        public WatermarkType Type { get; set; }
        public string FontName { get; set; }
        public int FontSize { get; set; }
        public bool Bold { get; set; }
        public bool Italic { get; set; }
        public bool Underline { get; set; }
        public Color TextColor { get; set; }
        public bool Shadow { get; set; }
        public Color ShadowColor { get; set; }
        public WatermarkPosition Position { get; set; }
        public PredefinedPosition Placement { get; set; }
        public int CustomTop { get; set; }
        public int CustomLeft { get; set; }
        /// <summary>
        /// Any int is accepted here, and no range is enforced.
        /// </summary>
        public int Transparency { get; set; }
        public int RandomInterval { get; set; }
        public ScrollDirection Scroll { get; set; }
        public int ScrollSpeed { get; set; }

        /// <summary>
        /// Text is 0, so Type starts as Text.
        /// </summary>
        public enum WatermarkType
        {
            Text,
            Image
        }

        /// <summary>
        /// Position starts as Predefined.
        /// </summary>
        public enum WatermarkPosition
        {
            Predefined,
            Custom,
            Random
        }

        /// <summary>
        /// A new instance starts at TopLeft.
        /// </summary>
        public enum PredefinedPosition
        {
            TopLeft,
            TopCenter,
            TopRight,
            CenterLeft,
            Center,
            CenterRight,
            BottomLeft,
            BottomCenter,
            BottomRight
        }

        /// <summary>
        /// None is 0, so Scroll starts as None.
        /// </summary>
        public enum ScrollDirection
        {
            None,
            LeftToRight,
            RightToLeft,
            TopToBottom,
            BottomToTop
        }
    }
}
