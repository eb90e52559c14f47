using System.Collections.Generic;
using System.Drawing;

namespace PelteMex.Core;

/// <summary>
/// How a stretch of text is spoken: voice, speed, pitch and volume, emphasis, spelling and the
/// reading context. Each setting applies only while its Has flag is set.
/// </summary>
public class SpeechStyle
{
    public SpeechStyle()
    {
    }

    public SpeechStyle(SpeechStyle style)
    {
        if (style == null)
            return;
        Voice = style.Voice;
        Pitch = style.Pitch;
        Speed = style.Speed;
        Volume = style.Volume;
        ContextType = style.ContextType;
        HasVoice = style.HasVoice;
        HasPitch = style.HasPitch;
        HasSpeed = style.HasSpeed;
        HasVolume = style.HasVolume;
        HasEmphasis = style.HasEmphasis;
        HasSpell = style.HasSpell;
        HasContextType = style.HasContextType;
    }

    /// <summary>
    /// A copy of the style, or null for null.
    /// </summary>
    public static SpeechStyle Copy(SpeechStyle style)
    {
        return style == null ? null : new SpeechStyle(style);
    }

    public string Voice { get; set; }
    public int Pitch { get; set; }
    public int Speed { get; set; }
    public int Volume { get; set; }
    public MPIContextType ContextType { get; set; }

    public bool HasVoice { get; set; }
    public bool HasPitch { get; set; }
    public bool HasSpeed { get; set; }
    public bool HasVolume { get; set; }
    public bool HasEmphasis { get; set; }
    public bool HasSpell { get; set; }
    public bool HasContextType { get; set; }

    private bool UsesVoice => HasVoice && !string.IsNullOrEmpty(Voice);
    private bool UsesContext => HasContextType && ContextType != MPIContextType.none;

    /// <summary>
    /// True when any setting is in force (the ones that its markup would write).
    /// </summary>
    public bool AnyStyles()
    {
        return UsesVoice || HasSpeed || HasPitch || HasVolume || HasSpell || HasEmphasis || UsesContext;
    }

    /// <summary>
    /// The settings in force as "name=value" parts, at most maxParts of them ("..." marks the
    /// rest).
    /// </summary>
    public string DisplayString(int maxParts)
    {
        var parts = new List<string>();
        if (UsesVoice) parts.Add("voice=" + Voice);
        if (HasSpeed) parts.Add("speed=" + Speed);
        if (HasPitch) parts.Add("pitch=" + Pitch);
        if (HasVolume) parts.Add("volume=" + Volume);
        if (HasSpell) parts.Add("spell");
        if (HasEmphasis) parts.Add("emph");
        if (UsesContext) parts.Add("context=" + ContextType);
        if (maxParts > 0 && parts.Count > maxParts)
        {
            parts.RemoveRange(maxParts, parts.Count - maxParts);
            parts.Add("...");
        }
        return string.Join(" ", parts);
    }

    /// <summary>
    /// The colour that marks styled text, by the first setting in force.
    /// </summary>
    public Color DisplayColor()
    {
        if (UsesVoice) return Color.LightSkyBlue;
        if (HasSpeed) return Color.LightGreen;
        if (HasPitch) return Color.Plum;
        if (HasVolume) return Color.Khaki;
        if (HasSpell) return Color.LightSalmon;
        if (HasEmphasis) return Color.LightPink;
        if (UsesContext) return Color.LightGray;
        return Color.Beige;
    }

    public override string ToString()
    {
        return DisplayString(0);
    }
}
