namespace PelteMex.LWData
{
	/// <summary>
	///    Holds the sentence-holder abbreviations (spoken word => spelled word) and
	///    enumerates their keys through AbbreviationEnum.
	/// </summary>
	public class Abbreviations : System.Collections.IEnumerable
	{
		/// <summary>
		/// The dictionary containing the spoken-word-to-spelled-word abbreviations.
		/// </summary>
		TstDictionary _dict;

		/// <summary>
		/// Creates an empty abbreviations dictionary.
		/// </summary>
		public Abbreviations()
		{
			// The argument is a flag the inline comment marks as "not XML".
			_dict = new TstDictionary( false /* Not XML */);
		}

		/// <summary>
		/// Satisfy the IEnumerable interface.
		/// </summary>
		public System.Collections.IEnumerator GetEnumerator()
		{
			// Each call returns a fresh enumerator over the same dictionary.
			return new AbbreviationEnum( _dict );
		}
	}

	///***************************************************************************

	/// <summary>
	///    Enumerates the keys of an abbreviations dictionary.
	/// </summary>
	public class AbbreviationEnum : System.Collections.IEnumerator
	{
		/// <summary>
		/// The built-in enumerator.
		/// </summary>
		TstDictionaryEnumerator i;

		/// <summary>
		/// Fire up our child's enumerator\indexer (i).
		/// </summary>
		public AbbreviationEnum( TstDictionary dict)
		{
			i = dict.GetEnumerator();
		}

		#region IEnumerator Members - Implementations on built-in enumerator where not orthogonal.

		public bool MoveNext()
		{
			return i.MoveNext();
		}

		public void Reset()
		{
			i.Reset();
		}

		public object Current
		{
			get
			{
				// Only keys are yielded; the spelled-out values are not exposed by enumeration.
				return i.Current.Key;
			}
		}

		#endregion
	}
}
