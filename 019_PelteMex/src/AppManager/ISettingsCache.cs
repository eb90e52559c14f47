/*
 * Holds user settings in memory, which LoadSettings fills and SaveSettings writes out. The
 * settings cover units, page tabs, rulers, input method, text-to-speech highlighting, run
 * defaults, button usage and message-window typing. Most values are read-only here. The input
 * method, highlight type, styles and colors, audio cue and thick-cursor flag also have setters.
 */
using PelteMex.Atom;
using PelteMex.Core;
using System.Drawing;

namespace PelteMex.AppManager
{
    public interface ISettingsCache
    {
        void SaveSettings();
        void LoadSettings();
        UnitType UnitType { get; }
        bool ShowPageTabControl { get; }
        bool ShowRulers { get; }
        InputMethodType InputMethodType { get; set; }
        TTSHighlightType TextHighlightType { get; set; }
        TTSRangeHighlightType TextHighlightStyle1 { get; set; }
        TTSRangeHighlightType TextHighlightStyle2 { get; set; }
        Color TextHighlightColor1 { get; set; }
        Color TextHighlightColor2 { get; set; }
        string PageOrientationDefault { get; }
        bool FullScreenRunMode { get; }
        bool ShowHoverState { get; }
        bool ScalePagesToFit { get; }
        bool SpeakAudioCue { get; set; }
        bool DisplayButtonUsage { get; }
        bool RecordButtonUsage { get; }
        bool DoSymbolAnimation { get; }
        bool MsgWndThickCursor { get; set; }
        /// <summary>
        /// An AppUIMode value, so it can name any mode, including the two run modes.
        /// </summary>
        AppUIMode DefaultRunMode { get; }
        int FreeformDropGridSize { get; }
        bool StripSpeechStyles { get; }
        bool MsgWndUseSymbols { get; }
        bool MsgWndAutocapitalize { get; }
        bool MsgWndAutospace { get; }
        bool MsgWndClearAfterSpeech { get; }
        bool MsgWndSpeakOnEntry { get; }
    }
}
