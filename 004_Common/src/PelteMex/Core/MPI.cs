/*
 * Prompt item kinds and text-reading contexts; markup kinds such as Voice, Volume or Spell have an
 * End kind that closes them, and a context chooses how a span reads, for example which date order.
 */
namespace PelteMex.Core;
  public enum MyPromptItemType {
    Text,
    Bookmark,
    Phonemes,
    SoundFile,
    Silence,
    Voice,
    EndVoice,
    Volume,
    EndVolume,
    Speed,
    EndSpeed,
    Pitch,
    EndPitch,
    Emphasis,
    EndEmphasis,
    Spell,
    EndSpell,
    Context,
    EndContext,
    SpeechEffect,
    // Items the sound manager adds
    Speak,
    Font,
    SpeechPitchDeltaUp,
    SpeechPitchDeltaDown,
    SpeechRateDeltaUp,
    SpeechRateDeltaDown,
    SpeechRateReset,
    SpeechFilestr,
    SpeechText,
    SpeechSource,
    SpeechMarkType,
    // Other names for the same items
    Sound = SoundFile,
    SpeechRate = Speed,
    SpeechVolume = Volume,
    SpeechPitch = Pitch,
  }
  public enum MPIContextType {
    none,
    date_mdy,
    date_dmy,
    date_ymd,
    date_ym,
    date_my,
    date_dm,
    date_md,
    date_year,
    time,
    number_cardinal,
    number_digit,
    number_fraction,
    number_decimal,
    Phone_Number,
    Currency,
    web_url,
    E_mail_address,
    address,
    // Other names for no special context
    Regular = none,
    MPIContextTypeDEFAULT = none,
  }
