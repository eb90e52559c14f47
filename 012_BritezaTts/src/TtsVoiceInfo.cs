using System;
using System.Collections.Generic;

namespace Briteza.Tts;

public enum VoiceAge
{
	NotSet = 0,
	Child,
	Teen,
	Adult,
	Senior,
}

public enum VoiceGender
{
	Neutral = 0,
	Male,
	Female,
	NotSet,
}

public enum VoiceQuality
{
	Restricted = 0,
	PersonalLow,
	FreeLow,
	RestrictedLow,
	Low,

	PersonalMedium,
	FreeMedium,
	RestrictedMedium,
	Medium,

	PersonalHigh,
	FreeHigh,
	RestrictedHigh,
	High,

	NotSet,
	Standard,
}

[Flags]
public enum VoiceTraits
{
	None = 0,
	Neural = 1 << 0
}

public class TtsVoiceInfo
{
	// this constant is currently here only so we can detect and correct an inconsistency in an external engine
	private static string AcapelaUidCopy = "2B5DF768-0BE9-4A08-8928-9AC4DF710C08";

	public string EngineUid { get; set; }
	public string DisplayName { get; set; }
	public string Key { get; set; }
	public string Language { get; set; }
	public VoiceAge Age { get; set; }
	public VoiceGender Gender { get; set; }
	public VoiceQuality Quality { get; set; }
	public string Version { get; set; }
	public object Tag { get; set; }

	public VoiceTraits Traits { get; set; }
	public string BritezaId { get; set; }
	public string BritezaVersion { get; set; }

	// variant specific data
	public string VariantName { get; set; }
	public int? VariantGeneration { get; set; }

	public TtsVoiceInfo()
	{
	}

	public TtsVoiceInfo(string data)
	{
		// Any other field count leaves every property at its default, with no error.
		string[] splits = data.Split([Separator], StringSplitOptions.None);

		int numSplits = splits.Length;
		// The eight-field layout adds Key and Quality, in the order read below.
		if (numSplits == OriginalNumSerializedFields)
			DeserializeOriginal(splits);
		else if (numSplits == NumSerializedFields)
			Deserialize(splits);
	}

	public TtsVoiceInfo(TtsVoiceInfo other)
	{
		EngineUid = other.EngineUid;
		DisplayName = other.DisplayName;
		Key = other.Key;
		Language = other.Language;
		Age = other.Age;
		Gender = other.Gender;
		Quality = other.Quality;
		Version = other.Version;
		Tag = other.Tag;

		Traits = other.Traits;
		BritezaId = other.BritezaId;
		BritezaVersion = other.BritezaVersion;

		// variant specific data
		VariantName = other.VariantName;
		VariantGeneration = other.VariantGeneration;
	}
	
	public override string ToString()
	{
		// Writes six fields with no Key or Quality, matching the six-field read path.
		return string.Format("{0}{1}{2}{3}{4}{5}{6}{7}{8}{9}{10}", EngineUid, Separator, DisplayName, Separator, Language, Separator, Age, Separator, Gender, Separator, Version);
	}

	// We have two ways of checking to determine if two voices are the same.
	// Equality (through overriding the Equals method), and equivalence which is a more permissible notion
	// In most use cases, they are indistinguishable, but for certain cases in which multiple versions are installed, they can be different.

	public bool IsEquivalent(TtsVoiceInfo other)
	{
		if (other is null)
			return false;

		if (string.Equals(EngineUid, other.EngineUid, StringComparison.Ordinal) == false)
			return false;
		if (string.Equals(DisplayName, other.DisplayName, StringComparison.OrdinalIgnoreCase) == false)
			return false;
		if (string.Equals(Language, other.Language, StringComparison.Ordinal) == false)
			return false;

		return true;
	}

	public override bool Equals(object obj)
	{
		var voiceInfo = obj as TtsVoiceInfo;

		if (voiceInfo is null)
			return false;

		if (IsEquivalent(voiceInfo) == false)
			return false;

		if (string.Equals(Key, voiceInfo.Key, StringComparison.Ordinal) == false)
			return false;
		if (string.Equals(Version, voiceInfo.Version, StringComparison.Ordinal) == false)
			return false;
		if (Age != voiceInfo.Age)
			return false;
		if (Gender != voiceInfo.Gender)
			return false;
		if (Traits != voiceInfo.Traits)
			return false;
		if (string.Equals(BritezaId, voiceInfo.BritezaId, StringComparison.Ordinal) == false)
			return false;
		if (string.Equals(BritezaVersion, voiceInfo.BritezaVersion, StringComparison.Ordinal) == false)
			return false;
		if (string.Equals(VariantName, voiceInfo.VariantName, StringComparison.Ordinal) == false)
			return false;
		if (VariantGeneration != voiceInfo.VariantGeneration)
			return false;

		return true;
	}

	public override int GetHashCode()
	{
		// Hashes only the serialized fields, ignoring case; voices that are Equal give strings that
		// match ignoring case, so the hash stays consistent.
		return StringComparer.OrdinalIgnoreCase.GetHashCode(ToString());
	}

	private void DeserializeOriginal(string[] splits)
	{
		int splitIndex = 0;

		EngineUid = splits[splitIndex++];
		DisplayName = splits[splitIndex++];
		Key = splits[splitIndex++];
		Language = splits[splitIndex++];
		// Enum.Parse throws on unknown names, so a bad record fails construction.
		Age = (VoiceAge)Enum.Parse(typeof(VoiceAge), splits[splitIndex++]);
		Gender = (VoiceGender)Enum.Parse(typeof(VoiceGender), splits[splitIndex++]);
		Quality = (VoiceQuality)Enum.Parse(typeof(VoiceQuality), splits[splitIndex++]);
		Version = splits[splitIndex++];

		// [[As a result of a bug in at some point, some persisted versions
		//  had the wrong version.  When we deserialize the data, correct the version
		//  to the new values]]
		//
		if (string.Equals(EngineUid, AcapelaUidCopy) && 
			string.Equals(Version, "8.501"))
		{
			this.Version = "1.8";
		}
	}

	private void Deserialize(string[] splits)
	{
		int splitIndex = 0;

		EngineUid = splits[splitIndex++];
		DisplayName = splits[splitIndex++];
		Language = splits[splitIndex++];
		Age = (VoiceAge)Enum.Parse(typeof(VoiceAge), splits[splitIndex++]);
		Gender = (VoiceGender)Enum.Parse(typeof(VoiceGender), splits[splitIndex++]);
		Version = splits[splitIndex++];
	}

	private static readonly string Separator = "@@";
	private static readonly int OriginalNumSerializedFields = 8;
	private static readonly int NumSerializedFields = 6;
}

public class TtsVoiceInfoEquivalentComparator : IEqualityComparer<TtsVoiceInfo>
{
	#region IEqualityComparer<TtsVoiceInfo>
	public bool Equals(TtsVoiceInfo x, TtsVoiceInfo y)
	{
		// Throws if x is null; y may be null.
		return x.IsEquivalent(y);
	}

	public int GetHashCode(TtsVoiceInfo obj)
	{
		// Case handling matches IsEquivalent, so equivalent voices always get equal hashes.
		return (obj.EngineUid?.GetHashCode() ?? 0)
			^ StringComparer.OrdinalIgnoreCase.GetHashCode(obj.DisplayName ?? "")
			^ (obj.Language?.GetHashCode() ?? 0);
	}
	#endregion
}
