using System;
using System.Drawing;

namespace PelteMex.Core
{
    /// <summary>Bookmarking allows the app to ask to be called back when the synthesizer reaches a given point within the produced utterance; at that point
    /// we may want highlight the displayed text corresponding to that utterance in some way. This record descrivbes what the highlighting
    /// should look like and what to do when the callback has been made</summary>
    public class TTSBookmarkInfo
    {
        /// <summary>
        /// Type together with two style/colour pairs describes the highlight, and Callback is what
        /// runs when the synthesizer reaches this bookmark.
        /// </summary>
        public TTSHighlightType Type;
        public TTSRangeHighlightType Style1;
        public Color Color1;
        public TTSRangeHighlightType Style2;
        public Color Color2;
        public TTSBookmarkCallback Callback;

        public TTSBookmarkInfo(TTSHighlightType type, TTSRangeHighlightType style1, Color color1, TTSRangeHighlightType style2, Color color2, TTSBookmarkCallback callback)
        {
            this.Type = type;
            this.Style1 = style1;
            this.Color1 = color1;
            this.Style2 = style2;
            this.Color2 = color2;
            this.Callback = callback;
        }
    }
}
