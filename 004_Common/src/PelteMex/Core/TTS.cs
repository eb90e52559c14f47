/*
 * Speech-output types: delegates that read or set a volume and report speech start, bookmarks, end
 * and completion, plus enums naming speech effects and how spoken text is highlighted. Many enum
 * members are aliases with equal values, so turning a value into text gives just one of its names,
 * not necessarily the one written in the source.
 */
using System;

namespace PelteMex.Core;
  //----------------------------------------------------------------------------
  public delegate int GetVolumeHandler();
  public delegate void AlternateVolumeHandler(int value);
  //----------------------------------------------------------------------------
  public delegate void TTSBookmarkCallback(TTSBookmarkCallbackType type, string bookmark, TTSBookmarkInfo info);
  //============================================================================
  public enum TTSBookmarkCallbackType {
    /// <summary>
    /// Start, Mark and End are 0, 1 and 2, so each alias below equals one of them; Word, for
    /// example, is 1.
    /// </summary>
    Start, Mark, End,
    // Other names the code uses for the same events.
    OnStart = Start, Started = Start,
    Preread = Mark, ReachedBookmark = Mark, Word = Mark,
    OnEnd = End, Ended = End, Finish = End,
  }
  //============================================================================
  public enum SpeechEffect {
    Cough,
    Cry,
    Eh,
    Kiss,
    Laugh,
    Mmm,
    Oh,
    Sniff,
    Swallow,
    Throat,
    Whistle,
    Yawn,
  }
  //----------------------------------------------------------------------------
  public enum TTSHighlightType {
    /// <summary>
    /// None is 0, so a default-initialized setting means no highlighting; the five kinds run from 0
    /// to 4.
    /// </summary>
    None,
    HighlightWord,
    HighlightWordAndSymbol,
    HighlightSentence,
    HighlightSentenceAndWord,
    // Other names the code and the settings use for the same kinds.
    Off = None,
    Word = HighlightWord,
    Cursor = HighlightWord,
    Sentence = HighlightSentence,
    SentenceAndWord = HighlightSentenceAndWord,
    WordAndSentence = HighlightSentenceAndWord,
    Symbol = HighlightWordAndSymbol,
    Symbols = HighlightWordAndSymbol,
    KryptonAndHighlightText = HighlightWordAndSymbol,
  }
  //----------------------------------------------------------------------------
  public enum TTSRangeHighlightType {
    /// <summary>
    /// FillColor through TextColor are 0 to 3 and the renderer styles 4 to 6; Normal, Border and
    /// HighContrast alias 0, 1 and 2.
    /// </summary>
    FillColor,
    OutlineColor,
    Invert,
    TextColor,
    // Styles the settings and renderers name
    Primary,
    Bolden,
    UnderlineGradient,
    Normal = FillColor,
    Border = OutlineColor,
    HighContrast = Invert,
    Emphasis = Invert,
    // What a range highlights
    Word,
    Phrase,
    Sentence,
    Reading,
    SelectedText,
    MsgWndSelection,
  }
  //----------------------------------------------------------------------------
  public delegate void SpeechCompletedHandler(object sender, EventArgs e);
  public delegate void SpeechBookmarkHandler(object sender, string mark);
