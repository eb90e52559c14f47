using System;
using System.Collections.Generic;
using System.Buffers;
using System.Runtime.CompilerServices;

namespace Brevity;

/// <summary>
/// Maps each language's TagCore to its slot so a tag array can be spread into one label per
/// language.
/// </summary>
internal sealed class LanguageLabelIndex
{
	private readonly Dictionary<TagCore, int> _tagCoreToLanguageIndex;
	private readonly int _languageCount;
	private readonly bool _devValidation = true;

	public LanguageLabelIndex(List<Language> languages, LanguageModel model)
	{
		_languageCount = languages.Count;
		_tagCoreToLanguageIndex = new Dictionary<TagCore, int>(languages.Count);

		foreach (var languageVariant in languages)
		{
			var tagCore = model.TagBoss.GetTagCore(languageVariant.TokenTagCoreName);
			if (tagCore == null)
				continue; //no error here, tag cores can be deleted
				
			if (_devValidation && _tagCoreToLanguageIndex.ContainsKey(tagCore))
				throw new InvalidOperationException($"Multiple languages share the same TagCore {tagCore}. This is not supported.");

			// The value stored is the language's SymbolIndex, which GetCompositeLabelsByLanguage
			// uses directly as a slot in an array of length _languageCount.
			_tagCoreToLanguageIndex[tagCore] = languageVariant.SymbolIndex;
		}
	}

	public RentedCompositeLabelBuffer GetCompositeLabelsByLanguage(Tag[] tags)
	{
		// The pool can return an array longer than _languageCount, and it may hold entries from an
		// earlier renter unless they were cleared on return, so the slots in use are cleared
		// before filling.
		var array = ArrayPool<string>.Shared.Rent(_languageCount);
		Array.Clear(array, 0, _languageCount);

		if (tags != null)
		{
			foreach (var tag in tags)
			{
				if (_tagCoreToLanguageIndex.TryGetValue(tag.TagCore, out var languageIndex))
					array[languageIndex] = tag.Value;
			}
		}

		return new RentedCompositeLabelBuffer(array, _languageCount);
	}
}

/// <summary>
/// As a ref struct it cannot be stored on the heap, which keeps the rented array tied to the
/// caller's scope until Dispose returns it.
/// </summary>
internal ref struct RentedCompositeLabelBuffer
{
	private string[] _array;
	private readonly int _length;

	internal RentedCompositeLabelBuffer(string[] array, int length)
	{
		_array = array;
		_length = length;
	}

	public readonly string this[int languageIndex]
	{
		get
		{
			// The check is against the logical length, not the rented array's length, so slots
			// beyond the language count stay hidden.
			if ((uint)languageIndex >= (uint)_length)
				throw new InvalidOperationException($"Language index {languageIndex} is out of range.");
			return _array[languageIndex];
		}
	}

	public void Dispose()
	{
		var array = _array;
		// Nulling the field first makes a second Dispose a no-op, so the array is never returned
		// to the pool twice.
		_array = null;

		if (array != null)
			ArrayPool<string>.Shared.Return(array, clearArray: true);
	}
}
