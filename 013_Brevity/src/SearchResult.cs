/*
 * Records one search hit, plus its scores, flags, rating and origin. A hit points at a symbol and
 * sense (optionally with a lexeme, audio and video) or at a tag. Clear unmarks every object the
 * hit refers to, then resets the hit's own rating and flags. MatchesSymbol compares a hit against
 * the shared static TargetSymbol, which must be set before it is called.
 */
using System.Runtime.CompilerServices;

namespace Brevity
{
	public class SearchResult
	{
		public Symbol? Symbol { get; set; }
		public Sense? Sense { get; set; }
		public Lexeme? Lexeme { get; set; }
		public Audio? Audio { get; set; }
		public Video? Video { get; set; }
		public Tag? Tag { get; set; }

		public ResultFlagEnum Flags { get; set; }
		public int Score1 { get; set; }
		public int Score2 { get; set; }

		public float MatchScore { get; set; }
		public byte Rating { get; set; }
		public SearchSourceEnum SearchSource { get; set; }
		public ResultOriginEnum ResultOrigin { get; set; }
		public string? BestString { get; set; }
		/// <summary>
		/// Static, so one value is shared by all results. MatchesSymbol reads it because it
		/// receives only the result.
		/// </summary>
		public static Symbol? TargetSymbol { get; set; }

		public bool HasCapitalizationMismatch
		{
			// True when the CapitalizationMismatch bit is set. The setter sets or clears only that
			// bit and leaves other flags unchanged.
			get { return ((Flags & ResultFlagEnum.CapitalizationMismatch) != ResultFlagEnum.NoFlags); }
			set
			{
				if (value)
					Flags |= ResultFlagEnum.CapitalizationMismatch;
				else
					Flags &= ~ResultFlagEnum.CapitalizationMismatch;
			}
		}
		/// <summary>
		/// Any nonzero rating counts as marked. Setting true stores 1, so a rating of 3 becomes 1;
		/// setting false stores 0.
		/// </summary>
		public bool IsMarked { get { return (Rating > 0); } set { Rating = (byte)(value ? 1 : 0); } }

		/// <summary>
		/// True only for name and content matches; every other origin gives false.
		/// </summary>
		public bool UseMatchScore
		{ get { return ((ResultOrigin == ResultOriginEnum.NameMatch) || (ResultOrigin == ResultOriginEnum.ContentMatch)); } }

		public SearchResult(Symbol symbol, Sense sense)
		{
			Symbol = symbol;
			Sense = sense;
			ResultOrigin = ResultOriginEnum.NameMatch;
		}

		public SearchResult(Symbol symbol, Sense sense, Lexeme lexeme)
			: this(symbol, sense)
		{
			Lexeme = lexeme;
		}

		public SearchResult(Symbol symbol, Sense sense, Lexeme lexeme, Audio audio, Video video)
			: this(symbol, sense, lexeme)
		{
			Audio = audio;
			Video = video;
		}

		public SearchResult(Tag tag)
		{
			Tag = tag;
			ResultOrigin = ResultOriginEnum.NameMatch;
		}

		public void Clear()
		{
			if (Sense != null)
				Sense.IsMarked = false;
			
			if (Symbol != null)
			{
				Symbol.IsMarked = false;
				// Also drops the symbol's best-result link so it no longer refers to an earlier
				// result.
				Symbol.BestResult = null;
			}
			
			if (Audio != null)
				Audio.IsMarked = false;
			
			if (Video != null)
				Video.IsMarked = false;
			
			if (Lexeme != null)
			{
				Lexeme.IsMarked = false;

				// Unmarks the lexeme's parent parteme too, when the lexeme has one.
				if (Lexeme.ParentParteme != null)
					Lexeme.ParentParteme.IsMarked = false;
			}

			Rating = 0;
			Flags = ResultFlagEnum.NoFlags;
		}

		public void ClearHelpers()
		{
			if (Symbol != null)
				Symbol.BestResult = null;
		}

		public static bool MatchesSymbol(SearchResult result)
		{ return (result.Symbol == TargetSymbol); }

		/// <summary>
		/// Copies every field by reference, so both results then share the same Symbol, Sense and
		/// other objects.
		/// </summary>
		public void CopyFrom(SearchResult sourceResult)
		{
			this.Symbol = sourceResult.Symbol;
			this.Sense = sourceResult.Sense;
			this.Lexeme = sourceResult.Lexeme;
			this.Audio = sourceResult.Audio;
			this.Video = sourceResult.Video;
			this.Tag = sourceResult.Tag;

			this.SearchSource = sourceResult.SearchSource;
			this.ResultOrigin = sourceResult.ResultOrigin;

			this.Flags = sourceResult.Flags;
			this.BestString = sourceResult.BestString;
			this.MatchScore = sourceResult.MatchScore;
			this.Score1 = sourceResult.Score1;
			this.Score2 = sourceResult.Score2;
			this.Rating = sourceResult.Rating;
		}

		public override string ToString()
		{
			// A missing symbol, sense or tag prints as NA. MatchScore shows three decimals, so 0.5
			// prints as 0.500.
			return string.Format("{0} {1:F3} ({2} {3} {4}) {5} {6}", BestString, MatchScore,
				(Symbol == null ? "NA" : Symbol.ID.ToString()),
				(Sense == null ? "NA" : Sense.ID.ToString()),
				(Tag == null ? "NA" : Tag.TagCore.GetCompositeName()),
				SearchSource,
				ResultOrigin);
		}
	}
}
