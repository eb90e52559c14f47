using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Briteza.Tts;

/// <summary>
/// Engine lookups go through an unsynchronized list, so registration must not overlap other calls.
/// </summary>
public class TtsMngr : ITtsMngr
{
	private readonly List<ITtsEngine> _engines;

	#region ITtsMngr
	public event EventHandler<TtsVoiceInfo> VoiceInstalled;
	public event EventHandler<TtsVoiceInfo> VoiceUninstalled;

	public TtsMngr()
	{
		_engines = [];
	}

	public bool RegisterEngine(ITtsEngine engine)
	{
		// avoid multiple registrations of the same instance
		if (_engines.Contains(engine))
			return true;

		// maintain order in which engines are added.  This can be important
		// if there's a conflict over the same voice.   Also this allows for
		// better testing because various voice is always supported in same order
		_engines.Add(engine);
		return true;
	}

	public bool UnregisterEngine(ITtsEngine engine)
	{
		if (_engines.Contains(engine) == false)
			return false;

		return _engines.Remove(engine);
	}

	public ITtsEngine GetEngine(string engineUid)
	{
		// The UID match is case-sensitive, unlike EngineFilter, which ignores case.
		return _engines.FirstOrDefault(engine => engine.Info.Uid.Equals(engineUid, StringComparison.Ordinal));
	}

	public IReadOnlyList<TtsEngineInfo> GetEngines()
	{
		return _engines.Select(engine => engine.Info).ToList();
	}

	public async Task<IReadOnlyList<TtsVoiceInfo>> GetVoicesAsync(CancellationToken cancellationToken)
	{
		// while we could parallelize this, it's very quick anyway due to information being cached
		var allVoices = new List<TtsVoiceInfo>();
		foreach (var engine in _engines)
		{
			// An engine that is already cancelled may return, so the token is checked after each
			// await.
			var voicesInEngine = await engine.GetVoicesAsync(cancellationToken);

			if (cancellationToken.IsCancellationRequested)
				break;

			allVoices.AddRange(voicesInEngine);

			if (cancellationToken.IsCancellationRequested)
				break;
		}

		// Cancellation returns the voices gathered so far instead of throwing.
		return allVoices;
	}

	public async Task<TtsVoiceInfo> GetVoiceAsync(TtsVoiceInfo requestedInfo, bool findClosetIfNoDirectMatch, CancellationToken cancellationToken)
	{
		IReadOnlyList<TtsVoiceInfo> allVoices = await GetVoicesAsync(cancellationToken);
		if (cancellationToken.IsCancellationRequested)
			return null;

		return GetMatchingVoice(requestedInfo, allVoices, findClosetIfNoDirectMatch);
	}

	public TtsVoiceInfo FindBestMatchingVoice(TtsVoiceInfo matchInfo, IEnumerable<TtsVoiceInfo> candidateVoices)
	{
		// use the internal API to find the closet knowing there are 
		// candidates to match
		return GetMatchingVoice(matchInfo, candidateVoices, findClosetIfNoDirectMatch: true);
	}

	public string GetPreferredPreviewText(TtsVoiceInfo voiceInfo)
	{
		// Null or unknown voices give an empty preview text rather than an exception.
		var engine = GetEngine(voiceInfo?.EngineUid ?? "");
		return engine?.GetPreferredPreviewText(voiceInfo) ?? "";
	}

	public ITtsVoice FactoryVoice(TtsVoiceInfo voiceInfo)
	{
		if (voiceInfo is null)
			return null;

		var engine = GetEngine(voiceInfo.EngineUid);
		if (engine is null)
			return null;

		return engine.FactoryVoice(voiceInfo);
	}

	public bool CanUninstallVoice(TtsVoiceInfo voiceInfo) 
	{
		if (voiceInfo is null)
			return false;

		var engine = GetEngine(voiceInfo.EngineUid);
		if (engine is null)
			return false;

		return engine.CanUninstallVoice(voiceInfo);
	}

	public async Task<TtsVoiceInfo> InstallVoiceAsync(string engineUid, string voiceDataLocation, ITtsZipFileService zipFileService, ITtsOperationProgressCallback<bool> progressCallback, CancellationToken cancellationToken)
	{
		var engine = GetEngine(engineUid);
		if (engine == null)
			return null;

		var installedVoice = await engine.InstallVoiceAsync(voiceDataLocation, zipFileService, progressCallback, cancellationToken);
		if (installedVoice != null)
		{
			// Raised only on success, on the thread that resumes after the install completes.
			if (VoiceInstalled != null)
				VoiceInstalled(this, installedVoice);
		}

		return installedVoice;
	}

	public async Task<bool> UninstallVoiceAsync(TtsVoiceInfo voiceInfo)
	{
		if (voiceInfo is null)
			return false;

		var engine = GetEngine(voiceInfo.EngineUid);
		if (engine == null)
			return false;

		var uninstalled = await engine.UninstallVoiceAsync(voiceInfo);
		if (uninstalled)
		{
			if (VoiceUninstalled != null)
				VoiceUninstalled(this, voiceInfo);
		}

		return uninstalled;
	}
	#endregion

	private TtsVoiceInfo GetMatchingVoice(TtsVoiceInfo matchInfo, IEnumerable<TtsVoiceInfo> candidateVoices, bool findClosetIfNoDirectMatch)
	{
		// Just look for the same voice.  We may need to provide mapping
		// options in the future, but for now let's just match what's
		// set if available.
		TtsVoiceInfo match = candidateVoices
			.FirstOrDefault(info => info.IsEquivalent(matchInfo));
		if (match != null)
			return match;

		if (findClosetIfNoDirectMatch == false)
			return null;

		// check if there are any voices in the list to match to, because we need that later on
		var allCandidateVoices = candidateVoices.ToList();
		if (allCandidateVoices.Count == 0)
			return null;

		// we haven't found a match, so we need to look for similar voices
		// and find the most closest.  Running the filters on the list.

		var narrowedCandidateVoices = GetFilteredVoices(matchInfo, allCandidateVoices);

		// we do our best to narrow down to a single voice, if we
		// don't end up with one, just pick the first one.

		return narrowedCandidateVoices.OrderBy(voice => voice.DisplayName).First();
	}

	private List<TtsVoiceInfo> GetFilteredVoices(TtsVoiceInfo matchInfo, List<TtsVoiceInfo> voices)
	{
		// Filters run from broadest to narrowest; each keeps the previous set when nothing would
		// survive it.
		var filters = new List<VoiceFilter>();
		filters.Add(new LanguageFilter());
		filters.Add(new CultureFilter());
		filters.Add(new GenderFilter());
		filters.Add(new AgeFilter());
		filters.Add(new EngineFilter());
		filters.Add(new DisplayNameFilter());

		foreach (var filter in filters)
			voices = filter.GetFilteredVoices(matchInfo, voices);

		return voices;
	}

	private abstract class VoiceFilter
	{
		protected abstract bool MatchesFilter(TtsVoiceInfo matchInfo, TtsVoiceInfo voice);

		public List<TtsVoiceInfo> GetFilteredVoices(TtsVoiceInfo matchInfo, List<TtsVoiceInfo> voices)
		{
			List<TtsVoiceInfo> filteredVoices = voices.Where(voice => MatchesFilter(matchInfo, voice)).ToList();
			// A filter never empties the set, so the final list always has at least one voice.
			return filteredVoices.Count > 0
				? filteredVoices
				: voices;
		}
	}

	private class LanguageFilter : VoiceFilter
	{
		protected override bool MatchesFilter(TtsVoiceInfo matchInfo, TtsVoiceInfo voice)
		{
			return GetTwoLetterLanguageCodeOrEmpty(voice).Equals(GetTwoLetterLanguageCodeOrEmpty(matchInfo), StringComparison.Ordinal);
		}

		private static string GetTwoLetterLanguageCodeOrEmpty(TtsVoiceInfo voiceInfo)
		{
			try
			{
				// A null Language throws ArgumentNullException here, which falls back to an empty
				// code.
				return new CultureInfo(voiceInfo.Language).TwoLetterISOLanguageName;
			}
			catch (ArgumentNullException)
			{
			}
			catch (CultureNotFoundException)
			{
				// We ran into some voice providers using incomplete IETF language tags 
				// (or non-standard language tags), thus this code:
				if (string.Equals(voiceInfo.Language, "en-SCT", StringComparison.OrdinalIgnoreCase))
					return "en";

				if (string.Equals(voiceInfo.Language, "no-NO", StringComparison.OrdinalIgnoreCase))
					return "nb";
			}

			// A two letter ISO language name can never be empty, so this is safe.
			return string.Empty;
		}
	}

	private class CultureFilter : VoiceFilter
	{
		protected override bool MatchesFilter(TtsVoiceInfo matchInfo, TtsVoiceInfo voice)
		{
			if (voice.Language == null)
				return matchInfo.Language == null;

			return voice.Language.Equals(matchInfo.Language, StringComparison.Ordinal);
		}
	}

	private class GenderFilter : VoiceFilter
	{
		protected override bool MatchesFilter(TtsVoiceInfo matchInfo, TtsVoiceInfo voice)
		{
			return voice.Gender == matchInfo.Gender;
		}
	}

	private class AgeFilter : VoiceFilter
	{
		protected override bool MatchesFilter(TtsVoiceInfo matchInfo, TtsVoiceInfo voice)
		{
			return voice.Age == matchInfo.Age;
		}
	}

	private class EngineFilter : VoiceFilter
	{
		protected override bool MatchesFilter(TtsVoiceInfo matchInfo, TtsVoiceInfo voice)
		{
			// Save yourself headache.  Until there's a clear indication the engines can
			// work mutually on each other voices, keep the engine filter here
			return string.Equals(matchInfo.EngineUid, voice.EngineUid, StringComparison.OrdinalIgnoreCase);
		}
	}

	private class DisplayNameFilter : VoiceFilter
	{
		protected override bool MatchesFilter(TtsVoiceInfo matchInfo, TtsVoiceInfo voice)
		{
			if (string.IsNullOrEmpty(voice.DisplayName))
				return string.IsNullOrEmpty(matchInfo.DisplayName);

			return voice.DisplayName.Equals(matchInfo.DisplayName, StringComparison.CurrentCultureIgnoreCase);
		}
	}
}
