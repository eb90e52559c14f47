/*
 * Orders search results by a list of sort rules. Each rule names one criterion, such as an entity
 * ID, a count, a match score, a label string or a tag. Callers build the list with the Add
 * methods, may reorder or reverse it, then call ScoreResults on the result list before sorting
 * with CompareResults. ScoreResults precomputes up to two integer keys per result for tag- and
 * ID-based rules and marks those rules with a score slot. CompareResults walks the rules in order,
 * using those keys where set and otherwise comparing the results' entities directly, and returns
 * at the first rule that separates a pair; when none does, it falls back to symbol ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using Brevity;

namespace Brevity;

/// <summary>
/// ScoreResults writes ScoreIndex and CompareVigorouslyOnTie onto the rules and Score1/Score2 onto
/// the results, and CompareResults reads them back. The keys therefore describe whichever result
/// list was scored last with this sorter's rules.
/// </summary>
public class MediaSorter
{
	/// <summary>
	/// Order matters: index 0 is the primary criterion, each later rule only breaks ties left by
	/// the earlier ones, and only the first two scoreable rules in this order get precomputed keys.
	/// </summary>
	public List<SortRule> SortRuleList { get; set; }

	/// <summary>
	/// Set from the search manager's current term in ScoreResults; no method in this class reads
	/// it.
	/// </summary>
	public string SearchTerm { get; set; }
	/// <summary>
	/// Captured from the model's culture settings in the constructor and not re-read afterwards.
	/// The label, lexeme-count and default-lexeme comparisons use it.
	/// </summary>
	public Language ActiveLanguage { get; set; }
	/// <summary>
	/// Used for tag lookup by name in AddSortTag and for language lookup in the label branch of the
	/// family-tag comparison.
	/// </summary>
	public LanguageModel ParentModel { get; set; }

	/// <summary>
	/// The model must be non-null and already have its culture settings, because the active
	/// language is read from it immediately. The sorter starts with no rules, so until rules are
	/// added CompareResults goes straight to its symbol-ID tie-break.
	/// </summary>
	public MediaSorter(LanguageModel model)
	{
		SortRuleList = new List<SortRule>();
		ParentModel = model;
		ActiveLanguage = model.CultureBoss.ActiveLanguage;
	}

	/// <summary>
	/// Removes every rule. Afterwards ScoreResults returns at once, and comparisons use only the
	/// final symbol-based tie-break.
	/// </summary>
	public void ClearAll()
	{
		SortRuleList.Clear();
	}

	/// <summary>
	/// Calls each rule's own Reset; ScoreResults runs this before it assigns new score slots.
	/// </summary>
	public void ResetAll()
	{
		foreach (SortRule sortRule in SortRuleList)
		{
			sortRule.Reset();
		}
	}

	/// <summary>
	/// Tells whether any rule compares MatchScore or the result's BestString, so a caller can
	/// decide whether those values must be filled before sorting. Returns at the first such rule;
	/// an empty list gives false.
	/// </summary>
	public bool NeedMatchScoreOrLabel()
	{
		foreach (SortRule sortRule in SortRuleList)
		{
			if (sortRule.SortType == SortTypeEnum.MatchPerfect
				|| sortRule.SortType == SortTypeEnum.MatchScore
				|| sortRule.SortType == SortTypeEnum.MatchClass
				|| sortRule.SortType == SortTypeEnum.Alphabetic
			)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Adds a non-family rule for the tag named by compositeName, or returns null when the name
	/// resolves to no tag.
	/// </summary>
	public SortRule AddSortTag(string compositeName)
	{
		return AddSortTag(compositeName, false);
	}

	/// <summary>
	/// Uses the same lookup with useFamily false, so a plain tag yields an ExactTagCore rule and a
	/// tag class yields a TagClass rule.
	/// </summary>
	public SortRule AddSortExactTag(string compositeName)
	{
		return AddSortTag(compositeName, false);
	}

	/// <summary>
	/// Requests a family rule; AddSortTag(TagCore, bool) downgrades it to an exact rule when the
	/// tag has no child list.
	/// </summary>
	public SortRule AddSortFamilyTag(string compositeName)
	{
		return AddSortTag(compositeName, true);
	}

	/// <summary>
	/// Resolves the name through the model's tag manager. An unknown name adds nothing and returns
	/// null, so callers that chain on the returned rule must check it.
	/// </summary>
	public SortRule AddSortTag(string compositeName, bool useFamily)
	{
		TagCore tagCore = ParentModel.TagBoss.GetTagCore(compositeName);
		if (tagCore != null)
		{
			return AddSortTag(tagCore, useFamily);
		}
		return null;
	}

	/// <summary>
	/// Chooses the rule type from the tag. A TagClass always gets a TagClass rule, whatever
	/// useFamily says. Any other tag gets a family rule only when one is requested and its
	/// ChildList is non-null. Example: useFamily true on a tag whose ChildList is null adds
	/// ExactTagCore. Duplicates are not checked, and the rule just appended is returned as the last
	/// list element.
	/// </summary>
	public SortRule AddSortTag(TagCore tagCore, bool useFamily)
	{
		if (tagCore is TagClass)
		{
			SortRuleList.Add(new SortRule(tagCore, SortTypeEnum.TagClass));
		}
		else
		{
			if (useFamily && tagCore.ChildList == null)
			{
				useFamily = false;
			}

			if (useFamily)
			{
				SortRuleList.Add(new SortRule(tagCore, SortTypeEnum.FamilyTagCore));
			}
			else
			{
				SortRuleList.Add(new SortRule(tagCore, SortTypeEnum.ExactTagCore));
			}
		}
		return SortRuleList[SortRuleList.Count - 1];
	}

	/// <summary>
	/// Appends a rule with no tag, for criteria that read the result itself, such as IDs, counts or
	/// scores. Duplicates are allowed, and the new rule is returned.
	/// </summary>
	public SortRule AddSortType(SortTypeEnum sortType)
	{
		SortRuleList.Add(new SortRule(sortType));

		return SortRuleList[SortRuleList.Count - 1];
	}

	/// <summary>
	/// Returns an existing rule with the same type whose Tag is an exact match of tag; otherwise it
	/// appends and returns a new one, so repeated calls do not stack identical criteria.
	/// IsExactMatch is called on the Tag of every rule of that type, so each of those rules needs a
	/// non-null Tag.
	/// </summary>
	public SortRule AddSortTypeIfNovel(SortTypeEnum sortType, Tag tag)
	{
		foreach (SortRule sortRule in SortRuleList)
		{
			if (sortRule.SortType == sortType && sortRule.Tag.IsExactMatch(tag))
			{
				return sortRule;
			}
		}
		SortRuleList.Add(new SortRule(tag, sortType));
		return SortRuleList[SortRuleList.Count - 1];
	}

	/// <summary>
	/// Deduplicates by type and by reference equality of the tag core, not by name. A different
	/// core object is treated as a new criterion.
	/// </summary>
	public SortRule AddSortTypeIfNovel(SortTypeEnum sortType, TagCore tagCore)
	{
		foreach (SortRule sortRule in SortRuleList)
		{
			if (sortRule.SortType == sortType && sortRule.TagCore == tagCore)
			{
				return sortRule;
			}
		}
		SortRuleList.Add(new SortRule(tagCore, sortType));
		return SortRuleList[SortRuleList.Count - 1];
	}

	/// <summary>
	/// Deduplicates by type and by delegate equality, meaning the same method and target. It
	/// returns the existing rule when one is found, otherwise the appended one.
	/// </summary>
	public SortRule AddCustomSortTypeIfNovel(SortTypeEnum sortType, SortCompare onSortCompare)
	{
		foreach (SortRule sortRule in SortRuleList)
		{
			if (sortRule.SortType == sortType && sortRule.OnSortCompare == onSortCompare)
			{
				return sortRule;
			}
		}
		SortRuleList.Add(new SortRule(onSortCompare, sortType));
		return SortRuleList[SortRuleList.Count - 1];
	}

	/// <summary>
	/// Appends the caller's rule as it is, with no duplicate check and no return value.
	/// </summary>
	public void AddSortRule(SortRule sortRule)
	{
		SortRuleList.Add(sortRule);
	}

	/// <summary>
	/// Returns the rule that AddSortType appended, with IsReversed set to true.
	/// </summary>
	public SortRule AddReversedSortType(SortTypeEnum sortType)
	{
		SortRule sortRule = AddSortType(sortType);
		sortRule.IsReversed = true;
		return sortRule;
	}

	/// <summary>
	/// Among the tags whose class has the requested type (every tag when tagType is Any), picks the
	/// one whose core has the lowest Index. Returns null when no tag qualifies or the array is null
	/// or empty. Ties keep the earlier tag because the test is strict. Example: qualifying indices
	/// 7, 3 and 5 return the tag with 3.
	/// </summary>
	public Tag GetBestTag(Tag[] tags, TagTypeEnum tagType)
	{
		if (tags == null || tags.Length == 0)
		{
			return null;
		}
		// A single tag skips the loop and only needs the type check.
		if (tags.Length == 1)
		{
			if (tagType == TagTypeEnum.Any || tagType == tags[0].TagCore.TagClass.TagType)
			{
				return tags[0];
			}
			return null;
		}

		// A tag whose index is not below this starting value can never be chosen.
		int minIndex = 1_000_000_000;
		Tag bestTag = null;
		foreach (Tag tag in tags)
		{
			if (tag.TagCore.Index < minIndex)
			{
				if (tagType == TagTypeEnum.Any || tagType == tag.TagCore.TagClass.TagType)
				{
					bestTag = tag;
					minIndex = tag.TagCore.Index;
				}
			}
		}
		return bestTag;
	}

	/// <summary>
	/// Makes the same lowest-Index choice with no type filter. A lone tag is returned without its
	/// index being read.
	/// </summary>
	public Tag GetBestTag(Tag[] tags)
	{
		if (tags == null || tags.Length == 0)
		{
			return null;
		}
		if (tags.Length == 1)
		{
			return tags[0];
		}

		int minIndex = 1_000_000_000;
		Tag bestTag = null;
		foreach (Tag tag in tags)
		{
			if (tag.TagCore.Index < minIndex)
			{
				bestTag = tag;
				minIndex = tag.TagCore.Index;
			}
		}
		return bestTag;
	}

	/// <summary>
	/// Returns the lowest-Index tag whose core belongs to targetTagClass, comparing classes by
	/// reference; null when no tag belongs. With one tag, a class mismatch falls through to the
	/// final return null.
	/// </summary>
	public Tag GetBestMatchingTag(Tag[] tags, TagClass targetTagClass)
	{
		if (tags == null || tags.Length == 0)
		{
			return null;
		}
		if (tags.Length == 1)
		{
			if (tags[0].TagCore.TagClass == targetTagClass)
			{
				return tags[0];
			}
		}
		else
		{
			int minIndex = 1_000_000_000;
			Tag bestTag = null;
			foreach (Tag tag in tags)
			{
				if (tag.TagCore.TagClass == targetTagClass && tag.TagCore.Index < minIndex)
				{
					bestTag = tag;
					minIndex = tag.TagCore.Index;
				}
			}
			return bestTag;
		}
		return null;
	}

	/// <summary>
	/// Only the first tag of targetTagClass in array order is examined. It is returned when its
	/// Style equals targetStyle by ordinal comparison; otherwise the method returns null without
	/// checking later tags of that class. Ordinal comparison is case-sensitive, and two null styles
	/// compare equal.
	/// </summary>
	public Tag GetMatchingStyleTag(Tag[] tags, TagClass targetTagClass, string targetStyle)
	{
		if (tags == null || tags.Length == 0)
		{
			return null;
		}
		if (tags.Length == 1)
		{
			if (tags[0].TagCore.TagClass == targetTagClass && string.CompareOrdinal(tags[0].TagCore.Style, targetStyle) == 0)
			{
				return tags[0];
			}
		}
		else
		{
			foreach (Tag tag in tags)
			{
				if (tag.TagCore.TagClass == targetTagClass)
				{
					if (string.CompareOrdinal(tag.TagCore.Style, targetStyle) == 0)
					{
						return tag;
					}
					return null;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Returns the first tag, in array order, whose core either is targetTagCore or has a parent
	/// for which IsDescendantOf the target is true. When a core has several parents each one is
	/// tried; with one parent, DefaultParent is used. A core without a parent matches only by
	/// identity. Null or empty input gives null.
	/// </summary>
	public Tag GetMatchingFamilyTag(Tag[] tags, TagCore targetTagCore)
	{
		if (tags == null || tags.Length == 0)
		{
			return null;
		}
		if (tags.Length == 1)
		{
			TagCore tagCore = tags[0].TagCore;
			if (tagCore == targetTagCore)
			{
				return tags[0];
			}
			if (tagCore.HasParent)
			{
				if (tagCore.ParentList.Count > 1)
				{
					for (int i = 0; i < tagCore.ParentList.Count; i++)
					{
						TagCore parentTag = tagCore.ParentList[i];
						if (parentTag.IsDescendantOf(targetTagCore))
						{
							return tags[0];
						}
					}
				}
				else
				{
					if (tagCore.DefaultParent.IsDescendantOf(targetTagCore))
					{
						return tags[0];
					}
				}
			}
		}
		else
		{
			foreach (Tag tag in tags)
			{
				TagCore tagCore = tag.TagCore;
				if (tagCore == targetTagCore)
				{
					return tag;
				}
				if (tagCore.HasParent)
				{
					if (tagCore.ParentList.Count > 1)
					{
						for (int i = 0; i < tagCore.ParentList.Count; i++)
						{
							TagCore parentTag = tagCore.ParentList[i];
							if (parentTag.IsDescendantOf(targetTagCore))
							{
								return tag;
							}
						}
					}
					else
					{
						if (tagCore.DefaultParent.IsDescendantOf(targetTagCore))
						{
							return tag;
						}
					}
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Orders two tags that may be null so that the smaller sorts first. A present tag goes before
	/// a missing one, then the lower core Index goes first, then, in classes that support
	/// membership, the higher Membership goes first. Two nulls, or equal indices in a class without
	/// membership, give 0. Example: indices 4 and 9 give -1; equal indices with memberships 3 and 1
	/// give -1.
	/// </summary>
	public static int CompareTagsByIndex(Tag tag1, Tag tag2)
	{
		if (tag1 != null)
		{
			if (tag2 == null)
			{
				return -1;
			}

			if (tag1.TagCore.Index < tag2.TagCore.Index)
			{
				return -1;
			}

			if (tag1.TagCore.Index > tag2.TagCore.Index)
			{
				return 1;
			}

			// Only tag1's class is consulted to decide whether membership breaks the tie.
			if (tag1.TagCore.TagClass.SupportsMembership)
			{
				if (tag1.Membership > tag2.Membership)
				{
					return -1;
				}

				if (tag1.Membership < tag2.Membership)
				{
					return 1;
				}
				return 0;
			}
		}
		else if (tag2 != null)
		{
			return 1;
		}
		return 0;
	}

	/// <summary>
	/// Ranks by presence alone: a present tag goes before a missing one, and two present tags
	/// compare equal whatever they contain.
	/// </summary>
	public static int CompareTagsByExistence(Tag tag1, Tag tag2)
	{
		if (tag1 != null)
		{
			if (tag2 == null)
			{
				return -1;
			}
		}
		else if (tag2 != null)
		{
			return 1;
		}
		return 0;
	}

	/// <summary>
	/// A present tag goes before a missing one, then the higher Membership goes first; equal
	/// memberships give 0.
	/// </summary>
	public static int CompareTagsByMembership(Tag tag1, Tag tag2)
	{
		if (tag1 != null)
		{
			if (tag2 == null)
			{
				return -1;
			}

			if (tag1.Membership > tag2.Membership)
			{
				return -1;
			}

			if (tag1.Membership < tag2.Membership)
			{
				return 1;
			}
			return 0;
		}
		else if (tag2 != null)
		{
			return 1;
		}
		return 0;
	}

	/// <summary>
	/// A present tag goes before a missing one. When tag1's class supports values, value tags
	/// precede other tags, and two value tags compare by culture-sensitive string.Compare on Value,
	/// in ascending order. When the class does not support values, two present tags compare equal.
	/// Unlike the other tag comparers, this one is an instance method.
	/// </summary>
	public int CompareTagsByAlphabeticValue(Tag tag1, Tag tag2)
	{
		if (tag1 != null)
		{
			if (tag2 == null)
			{
				return -1;
			}
			if (tag1.TagCore.TagClass.SupportsValue)
			{
				if (tag1 is ValueTag)
				{
					if (tag2 is ValueTag)
					{
						return string.Compare(tag1.Value, tag2.Value);
					}
					return -1;
				}
				else if (tag2 is ValueTag)
				{
					return 1;
				}
			}
		}
		else if (tag2 != null)
		{
			return 1;
		}
		return 0;
	}

	/// <summary>
	/// Follows the shape of the alphabetic comparer but parses each Value with Convert.ToInt32 and
	/// puts the larger number first. Example: values "12" and "7" give -1. A null Value converts to
	/// 0. Text that is not an integer makes Convert throw FormatException, which propagates out of
	/// the sort.
	/// </summary>
	public static int CompareTagsByNumericValue(Tag tag1, Tag tag2)
	{
		if (tag1 != null)
		{
			if (tag2 == null)
			{
				return -1;
			}
			if (tag1.TagCore.TagClass.SupportsValue)
			{
				if (tag1 is ValueTag)
				{
					if (tag2 is ValueTag)
					{
						int value1 = Convert.ToInt32(tag1.Value);
						int value2 = Convert.ToInt32(tag2.Value);
						if (value1 > value2)
						{
							return -1;
						}
						if (value2 > value1)
						{
							return 1;
						}
					}
					else
					{
						return -1;
					}
				}
				else if (tag2 is ValueTag)
				{
					return 1;
				}
			}
		}
		else if (tag2 != null)
		{
			return 1;
		}
		return 0;
	}

	/// <summary>
	/// A present tag goes before a missing one. In classes that support relations, relation tags
	/// precede other tags, and the larger TagRelation enum value goes first. Equal relations give
	/// 0.
	/// </summary>
	public static int CompareTagsByRelation(Tag tag1, Tag tag2)
	{
		if (tag1 != null)
		{
			if (tag2 == null)
			{
				return -1;
			}
			if (tag1.TagCore.TagClass.SupportsRelation)
			{
				if (tag1 is RelationTag)
				{
					if (tag2 is RelationTag)
					{
						int relation1 = (int)tag1.TagRelation;
						int relation2 = (int)tag2.TagRelation;
						if (relation1 > relation2)
						{
							return -1;
						}
						if (relation2 > relation1)
						{
							return 1;
						}
					}
					else
					{
						return -1;
					}
				}
				else if (tag2 is RelationTag)
				{
					return 1;
				}
			}
		}
		else if (tag2 != null)
		{
			return 1;
		}
		return 0;
	}

	/// <summary>
	/// In relation-capable classes, link tags precede other tags, then the larger TagRelation goes
	/// first, then the larger LinkID. When tag1 is not a link tag but tag2 is a relation tag, tag2
	/// goes first.
	/// </summary>
	public static int CompareTagsByToken(Tag tag1, Tag tag2)
	{
		if (tag1 != null)
		{
			if (tag2 == null)
			{
				return -1;
			}
			if (tag1.TagCore.TagClass.SupportsRelation)
			{
				if (tag1 is LinkTag)
				{
					if (tag2 is LinkTag)
					{
						int relation1 = (int)tag1.TagRelation;
						int relation2 = (int)tag2.TagRelation;
						if (relation1 > relation2)
						{
							return -1;
						}
						if (relation2 > relation1)
						{
							return 1;
						}
						if (tag1.LinkID > tag2.LinkID)
						{
							return -1;
						}
						if (tag2.LinkID > tag1.LinkID)
						{
							return 1;
						}
					}
					else
					{
						return -1;
					}
				}
				else if (tag2 is RelationTag)
				{
					return 1;
				}
			}
		}
		else if (tag2 != null)
		{
			return 1;
		}
		return 0;
	}

	/// <summary>
	/// Has the shape of a Comparison&lt;SearchResult&gt;: a negative value puts result1 first. Each
	/// rule returns at the first difference it finds; a rule that does not separate the pair breaks
	/// out of the switch, and the next rule is tried. Most cases return the rule's own LessThan or
	/// GreaterThan values. Unless noted, a present entity sorts before a missing one, and higher
	/// counts, scores and frequencies sort first.
	/// </summary>
	public int CompareResults(SearchResult result1, SearchResult result2)
	{
		// Identical references are equal without any rule being consulted.
		if (result1 == result2)
		{
			return 0;
		}

		// Define symbols only once per comparison below.
		Symbol symbol1 = result1.Symbol;
		Symbol symbol2 = result2.Symbol;

		if (SortRuleList.Count > 0)
		{
			foreach (SortRule sortRule in SortRuleList)
			{
				// A rule given a score slot by ScoreResults first compares the precomputed
				// integers, and the lower key sorts first in the rule's direction. Example: keys
				// 12 and 40 return the rule's LessThan.
				if (sortRule.ScoreIndex != 0)
				{
					if (sortRule.ScoreIndex == 1)
					{
						if (result1.Score1 < result2.Score1)
						{
							return sortRule.LessThan;
						}
						if (result1.Score1 > result2.Score1)
						{
							return sortRule.GreaterThan;
						}
					}
					else
					{
						if (result1.Score2 < result2.Score2)
						{
							return sortRule.LessThan;
						}
						if (result1.Score2 > result2.Score2)
						{
							return sortRule.GreaterThan;
						}
					}
					// On equal keys a plain scored rule moves on to the next rule. A rule marked
					// to compare vigorously also runs its switch case, which can look at tag
					// details that the integer key does not hold.
					if (!sortRule.CompareVigorouslyOnTie)
						continue;
					// With multiple unspecifieds, continue comparing below using a single ScoreIndex scheme when ties are broken.
				}

				switch (sortRule.SortType)
				{
					// Compares BestString with String.CompareTo, which is culture-sensitive;
					// result1's BestString must be non-null for the call.
					case SortTypeEnum.Alphabetic:
						{
						int comp = result1.BestString.CompareTo(result2.BestString);
						if (comp != 0)
						{
							if (comp >= 0)
							{
								return sortRule.GreaterThan;
							}
							return sortRule.LessThan;
						}
						break;
						}

					// The lower SearchSource goes first.
					case SortTypeEnum.Source:
						if (result1.SearchSource < result2.SearchSource)
						{
							return sortRule.LessThan;
						}
						if (result1.SearchSource > result2.SearchSource)
						{
							return sortRule.GreaterThan;
						}
						break;

					// A result without a sense goes after one with a sense; otherwise the lower
					// Sense ID goes first.
					case SortTypeEnum.SenseID:
						if (result1.Sense == null)
						{
							if (result2.Sense != null)
							{
								return sortRule.GreaterThan;
							}
						}
						else
						{
							if (result2.Sense == null)
							{
								return sortRule.LessThan;
							}
							// Important that these are not reversed (ex: for search results from other tags like Latest).
							if (result1.Sense.ID < result2.Sense.ID)
							{
								return sortRule.LessThan;
							}
							if (result1.Sense.ID > result2.Sense.ID)
							{
								return sortRule.GreaterThan;
							}
						}
						break;

					// Applies the same missing-last, lower-ID-first order to the symbols captured
					// above.
					case SortTypeEnum.SymbolID:
						if (symbol1 == null)
						{
							if (symbol2 != null)
							{
								return sortRule.GreaterThan;
							}
						}
						else
						{
							if (symbol2 == null)
							{
								return sortRule.LessThan;
							}
							if (symbol1.ID < symbol2.ID)
							{
								return sortRule.LessThan;
							}
							if (symbol1.ID > symbol2.ID)
							{
								return sortRule.GreaterThan;
							}
						}
						break;

					// Groups results by the ID of the lexeme's parent parteme, so each lexeme is
					// expected to have a parent here.
					case SortTypeEnum.PartemeID:
						if (result1.Lexeme == null)
						{
							if (result2.Lexeme != null)
							{
								return sortRule.GreaterThan;
							}
						}
						else
						{
							if (result2.Lexeme == null)
							{
								return sortRule.LessThan;
							}
							if (result1.Lexeme.ParentParteme.ID < result2.Lexeme.ParentParteme.ID)
							{
								return sortRule.LessThan;
							}
							if (result1.Lexeme.ParentParteme.ID > result2.Lexeme.ParentParteme.ID)
							{
								return sortRule.GreaterThan;
							}
						}
						break;

					// Applies the same missing-last order, then the lower ID, to the lexeme
					// itself.
					case SortTypeEnum.LexemeID:
						if (result1.Lexeme == null)
						{
							if (result2.Lexeme != null)
							{
								return sortRule.GreaterThan;
							}
						}
						else
						{
							if (result2.Lexeme == null)
							{
								return sortRule.LessThan;
							}
							if (result1.Lexeme.ID < result2.Lexeme.ID)
							{
								return sortRule.LessThan;
							}
							if (result1.Lexeme.ID > result2.Lexeme.ID)
							{
								return sortRule.GreaterThan;
							}
						}
						break;

					// Audio here, and video in the next case, follow the same missing-last,
					// lower-ID-first pattern.
					case SortTypeEnum.AudioID:
						if (result1.Audio == null)
						{
							if (result2.Audio != null)
							{
								return sortRule.GreaterThan;
							}
						}
						else
						{
							if (result2.Audio == null)
							{
								return sortRule.LessThan;
							}
							if (result1.Audio.ID < result2.Audio.ID)
							{
								return sortRule.LessThan;
							}
							if (result1.Audio.ID > result2.Audio.ID)
							{
								return sortRule.GreaterThan;
							}
						}
						break;

					case SortTypeEnum.VideoID:
						if (result1.Video == null)
						{
							if (result2.Video != null)
							{
								return sortRule.GreaterThan;
							}
						}
						else
						{
							if (result2.Video == null)
							{
								return sortRule.LessThan;
							}
							if (result1.Video.ID < result2.Video.ID)
							{
								return sortRule.LessThan;
							}
							if (result1.Video.ID > result2.Video.ID)
							{
								return sortRule.GreaterThan;
							}
						}
						break;

					// Compares the IDs of each sense's default symbol, with a missing default
					// last. Both results must have a Sense, because DefaultSymbol is read without
					// a null check.
					case SortTypeEnum.SenseSymbolID:
						{
						Sense sense1 = result1.Sense;
						Sense sense2 = result2.Sense;
						if (sense1.DefaultSymbol != null)
						{
							if (sense2.DefaultSymbol != null)
							{
								if (sense1.DefaultSymbol.ID < sense2.DefaultSymbol.ID)
								{
									return sortRule.LessThan;
								}
								if (sense1.DefaultSymbol.ID > sense2.DefaultSymbol.ID)
								{
									return sortRule.GreaterThan;
								}
							}
							else
							{
								return sortRule.LessThan;
							}
						}
						else if (sense2.DefaultSymbol != null)
						{
							return sortRule.GreaterThan;
						}
						break;
						}

					// Mirrors the previous case from the symbol side, so both results must have a
					// symbol.
					case SortTypeEnum.SymbolSenseID:
						if (symbol1.DefaultSense != null)
						{
							if (symbol2.DefaultSense != null)
							{
								if (symbol1.DefaultSense.ID < symbol2.DefaultSense.ID)
								{
									return sortRule.LessThan;
								}
								if (symbol1.DefaultSense.ID > symbol2.DefaultSense.ID)
								{
									return sortRule.GreaterThan;
								}
							}
							else
							{
								return sortRule.LessThan;
							}
						}
						else if (symbol2.DefaultSense != null)
						{
							return sortRule.GreaterThan;
						}
						break;

					// The nested checks give this order: results with audio go before those
					// without; among those, audio with a default sense goes first; then the lower
					// default sense ID. Example: default sense IDs 5 and 9 return LessThan; audio
					// without a default sense against audio with one returns GreaterThan.
					case SortTypeEnum.AudioSenseID:
						{
						Audio soundFile1 = result1.Audio;
						Audio soundFile2 = result2.Audio;
						if (soundFile1 != null)
						{
							if (soundFile2 != null)
							{
								Sense soundSense1 = soundFile1.DefaultSense;
								Sense soundSense2 = soundFile2.DefaultSense;
								if (soundSense1 != null)
								{
									if (soundSense2 != null)
									{
										if (soundSense1.ID < soundSense2.ID)
										{
											return sortRule.LessThan;
										}
										if (soundSense1.ID > soundSense2.ID)
										{
											return sortRule.GreaterThan;
										}
									}
									else
									{
										return sortRule.LessThan;
									}
								}
								else if (soundSense2 != null)
								{
									return sortRule.GreaterThan;
								}
							}
							else
							{
								return sortRule.LessThan;
							}
						}
						else if (soundFile2 != null)
						{
							return sortRule.GreaterThan;
						}
						break;
						}

					// Applies the same nesting to each result's Video and its default sense.
					case SortTypeEnum.VideoSenseID:
						{
							Video soundFile = result1.Video;
							Video soundFile2 = result2.Video;
							if (soundFile != null)
							{
								if (soundFile2 != null)
								{
									Sense soundSense1 = soundFile.DefaultSense;
									Sense soundSense2 = soundFile2.DefaultSense;
									if (soundSense1 != null)
									{
										if (soundSense2 != null)
										{
											if (soundSense1.ID < soundSense2.ID)
											{
												return sortRule.LessThan;
											}
											if (soundSense1.ID > soundSense2.ID)
											{
												return sortRule.GreaterThan;
											}
										}
										else
										{
											return sortRule.LessThan;
										}
									}
									else if (soundSense2 != null)
									{
										return sortRule.GreaterThan;
									}
								}
								else
								{
									return sortRule.LessThan;
								}
							}
							else if (soundFile2 != null)
							{
								return sortRule.GreaterThan;
							}
							break;
						}

					// Walks from each result's sense to its default audio. A missing sense goes
					// last, then a missing default audio, then the lower audio ID goes first.
					case SortTypeEnum.SenseAudioID:
						{
							Sense sense = result1.Sense;
							Sense sense3 = result2.Sense;
							if (sense != null)
							{
								if (sense3 != null)
								{
									Audio soundFile = sense.DefaultAudio;
									Audio soundFile6 = sense3.DefaultAudio;
									if (soundFile != null)
									{
										if (soundFile6 != null)
										{
											if (soundFile.ID < soundFile6.ID)
											{
												return sortRule.LessThan;
											}
											if (soundFile.ID > soundFile6.ID)
											{
												return sortRule.GreaterThan;
											}
										}
										else
										{
											return sortRule.LessThan;
										}
									}
									else if (soundFile6 != null)
									{
										return sortRule.GreaterThan;
									}
								}
								else
								{
									return sortRule.LessThan;
								}
							}
							else if (sense3 != null)
							{
								return sortRule.GreaterThan;
							}
							break;
						}

					// The parteme is reached through the result's lexeme. A result without a
					// lexeme counts as having no parteme and goes last.
					case SortTypeEnum.PartemeAudioID:
						{
							Parteme sense = (result1.Lexeme != null) ? result1.Lexeme.ParentParteme : null;
							Parteme sense4 = (result2.Lexeme != null) ? result2.Lexeme.ParentParteme : null;
							if (sense != null)
							{
								if (sense4 != null)
								{
									Audio soundFile4 = sense.DefaultAudio;
									Audio soundFile7 = sense4.DefaultAudio;
									if (soundFile4 != null)
									{
										if (soundFile7 != null)
										{
											if (soundFile4.ID < soundFile7.ID)
											{
												return sortRule.LessThan;
											}
											if (soundFile4.ID > soundFile7.ID)
											{
												return sortRule.GreaterThan;
											}
										}
										else
										{
											return sortRule.LessThan;
										}
									}
									else if (soundFile7 != null)
									{
										return sortRule.GreaterThan;
									}
								}
								else
								{
									return sortRule.LessThan;
								}
							}
							else if (sense4 != null)
							{
								return sortRule.GreaterThan;
							}
							break;
						}

					// Goes from the sense to its default video, with the same ordering as the
					// sense-to-audio case.
					case SortTypeEnum.SenseVideoID:
						{
							Sense sense = result1.Sense;
							Sense sense5 = result2.Sense;
							if (sense != null)
							{
								if (sense5 != null)
								{
									Video soundFile5 = sense.DefaultVideo;
									Video soundFile8 = sense5.DefaultVideo;
									if (soundFile5 != null)
									{
										if (soundFile8 != null)
										{
											if (soundFile5.ID < soundFile8.ID)
											{
												return sortRule.LessThan;
											}
											if (soundFile5.ID > soundFile8.ID)
											{
												return sortRule.GreaterThan;
											}
										}
										else
										{
											return sortRule.LessThan;
										}
									}
									else if (soundFile8 != null)
									{
										return sortRule.GreaterThan;
									}
								}
								else
								{
									return sortRule.LessThan;
								}
							}
							else if (sense5 != null)
							{
								return sortRule.GreaterThan;
							}
							break;
						}

					// Compares the default lexeme of each lexeme's parent parteme. Both results
					// must carry a lexeme whose parteme has a default lexeme, because nothing here
					// checks for null.
					case SortTypeEnum.PartemeLexemeID:
						{
							Lexeme lexeme1 = result1.Lexeme.ParentParteme.DefaultLexeme;
							Lexeme lexeme2 = result2.Lexeme.ParentParteme.DefaultLexeme;
							if (lexeme1.ID < lexeme2.ID)
							{
								return sortRule.LessThan;
							}
							if (lexeme1.ID > lexeme2.ID)
							{
								return sortRule.GreaterThan;
							}
							break;
						}

					// The lower parent parteme ID goes first. Both results must have a lexeme with
					// a parent.
					case SortTypeEnum.LexemePartemeID:
						{
							Parteme parteme1 = result1.Lexeme.ParentParteme;
							Parteme parteme2 = result2.Lexeme.ParentParteme;
							if (parteme1.ID < parteme2.ID)
							{
								return sortRule.LessThan;
							}
							if (parteme1.ID > parteme2.ID)
							{
								return sortRule.GreaterThan;
							}
							break;
						}

					// Finds each sense's default lexeme for the active language and compares the
					// IDs of their partemes; a sense without such a lexeme goes last. Both results
					// must have a Sense.
					case SortTypeEnum.SensePartemeID:
						{
							Sense sense1 = result1.Sense;
							Sense sense2 = result2.Sense;
							Lexeme defaultSymbol = sense1.GetDefaultLexeme(ActiveLanguage);
							Lexeme defaultSymbol2 = sense2.GetDefaultLexeme(ActiveLanguage);
							if (defaultSymbol == null)
							{
								if (defaultSymbol2 != null)
								{
									return sortRule.GreaterThan;
								}
							}
							else
							{
								if (defaultSymbol2 == null)
								{
									return sortRule.LessThan;
								}
								Parteme parteme1 = defaultSymbol.ParentParteme;
								Parteme parteme2 = defaultSymbol2.ParentParteme;
								if (parteme1.ID < parteme2.ID)
								{
									return sortRule.LessThan;
								}
								if (parteme1.ID > parteme2.ID)
								{
									return sortRule.GreaterThan;
								}
							}
							break;
						}

					// Goes from the audio to its default parteme, then the lower parteme ID goes
					// first; a missing audio or parteme goes last.
					case SortTypeEnum.AudioPartemeID:
						{
							Audio soundFile1 = result1.Audio;
							Audio soundFile2 = result2.Audio;
							if (soundFile1 != null)
							{
								if (soundFile2 != null)
								{
									Parteme soundSense1 = soundFile1.DefaultParteme;
									Parteme soundSense2 = soundFile2.DefaultParteme;
									if (soundSense1 != null)
									{
										if (soundSense2 != null)
										{
											if (soundSense1.ID < soundSense2.ID)
											{
												return sortRule.LessThan;
											}
											if (soundSense1.ID > soundSense2.ID)
											{
												return sortRule.GreaterThan;
											}
										}
										else
										{
											return sortRule.LessThan;
										}
									}
									else if (soundSense2 != null)
									{
										return sortRule.GreaterThan;
									}
								}
								else
								{
									return sortRule.LessThan;
								}
							}
							else if (soundFile2 != null)
							{
								return sortRule.GreaterThan;
							}
							break;
						}

					// Goes from the lexeme to its parteme's default lexeme and compares that
					// lexeme's sense ID, putting a missing sense last. A result with a lexeme is
					// expected to have a parteme with a default lexeme.
					case SortTypeEnum.PartemeSenseID:
						if (result1.Lexeme == null)
						{
							if (result2.Lexeme != null)
							{
								return sortRule.GreaterThan;
							}
						}
						else
						{
							if (result2.Lexeme == null)
							{
								return sortRule.LessThan;
							}
							Lexeme defaultSymbol1 = result1.Lexeme.ParentParteme.DefaultLexeme;
							Lexeme defaultSymbol2 = result2.Lexeme.ParentParteme.DefaultLexeme;
							if (defaultSymbol1.Sense != null)
							{
								if (defaultSymbol2.Sense != null)
								{
									if (defaultSymbol1.Sense.ID < defaultSymbol2.Sense.ID)
									{
										return sortRule.LessThan;
									}
									if (defaultSymbol1.Sense.ID > defaultSymbol2.Sense.ID)
									{
										return sortRule.GreaterThan;
									}
								}
								else
								{
									return sortRule.LessThan;
								}
							}
							else if (defaultSymbol2.Sense != null)
							{
								return sortRule.GreaterThan;
							}
						}
						break;

					// Compares the sense attached to the result's own lexeme: a present lexeme
					// goes first, then a present sense, then the lower sense ID.
					case SortTypeEnum.LexemeSenseID:
						if (result1.Lexeme == null)
						{
							if (result2.Lexeme != null)
							{
								return sortRule.GreaterThan;
							}
						}
						else
						{
							if (result2.Lexeme == null)
							{
								return sortRule.LessThan;
							}
							if (result1.Lexeme.Sense != null)
							{
								if (result2.Lexeme.Sense != null)
								{
									if (result1.Lexeme.Sense.ID < result2.Lexeme.Sense.ID)
									{
										return sortRule.LessThan;
									}
									if (result1.Lexeme.Sense.ID > result2.Lexeme.Sense.ID)
									{
										return sortRule.GreaterThan;
									}
								}
								else
								{
									return sortRule.LessThan;
								}
							}
							else if (result2.Lexeme.Sense != null)
							{
								return sortRule.GreaterThan;
							}
						}
						break;

					// Takes each sense's default lexeme in the active language, with a missing one
					// last, then the lower lexeme ID goes first. Both results must have a Sense.
					case SortTypeEnum.SenseLexemeID:
						{
							Sense sense1 = result1.Sense;
							Sense sense2 = result2.Sense;
							Lexeme defaultSymbol = sense1.GetDefaultLexeme(ActiveLanguage);
							Lexeme defaultSymbol2 = sense2.GetDefaultLexeme(ActiveLanguage);
							if (defaultSymbol == null)
							{
								if (defaultSymbol2 != null)
								{
									return sortRule.GreaterThan;
								}
							}
							else
							{
								if (defaultSymbol2 == null)
								{
									return sortRule.LessThan;
								}
								if (defaultSymbol.ID < defaultSymbol2.ID)
								{
									return sortRule.LessThan;
								}
								if (defaultSymbol.ID > defaultSymbol2.ID)
								{
									return sortRule.GreaterThan;
								}
							}
							break;
						}

					// The ID of the parteme's canonical lexeme decides. A null parteme counts as
					// having no canonical lexeme and sorts last, but both results' Lexeme must be
					// non-null.
					case SortTypeEnum.CanonicalLexemeID:
						{
							Parteme parteme1 = result1.Lexeme.ParentParteme;
							Parteme parteme2 = result2.Lexeme.ParentParteme;
							Lexeme defaultSymbol = parteme1 == null ? null : parteme1.CanonicalLexeme;
							Lexeme defaultSymbol2 = parteme2 == null ? null : parteme2.CanonicalLexeme;
							if (defaultSymbol != null)
							{
								if (defaultSymbol2 != null)
								{
									if (defaultSymbol.ID < defaultSymbol2.ID)
									{
										return sortRule.LessThan;
									}
									if (defaultSymbol.ID > defaultSymbol2.ID)
									{
										return sortRule.GreaterThan;
									}
								}
								else
								{
									return sortRule.LessThan;
								}
							}
							else if (defaultSymbol2 != null)
							{
								return sortRule.GreaterThan;
							}
							break;
						}

					// Canonical partemes go first; two canonical or two non-canonical partemes tie
					// here.
					case SortTypeEnum.PartemeIsCanonical:
						{
							Parteme parteme1 = result1.Lexeme.ParentParteme;
							Parteme parteme2 = result2.Lexeme.ParentParteme;
							if (parteme1 != null && parteme1.IsCanonical)
							{
								if (parteme2 == null || !parteme2.IsCanonical)
								{
									return sortRule.LessThan;
								}
							}
							else if (parteme2 != null && parteme2.IsCanonical)
							{
								return sortRule.GreaterThan;
							}
							break;
						}

					// Applies only when both results share the same non-null sense. Each symbol's
					// position in that sense's Symbols array decides, earlier first, and a symbol
					// that is not in the array goes last. Example: positions 0 and 2 give
					// LessThan. Results from different senses fall through to the next rule.
					case SortTypeEnum.SymbolInSenseOrder:
						if (result1.Sense != null && result1.Sense == result2.Sense)
						{
							int index1 = Array.IndexOf(result1.Sense.Symbols, symbol1);
							int index2 = Array.IndexOf(result2.Sense.Symbols, symbol2);
							if (index1 >= 0)
							{
								if (index2 < 0)
								{
									return sortRule.LessThan;
								}
								if (index1 < index2)
								{
									return sortRule.LessThan;
								}
								return sortRule.GreaterThan;
							}
							if (index2 >= 0)
							{
								return sortRule.GreaterThan;
							}
						}
						break;

					// A result whose capitalization matches goes before one with a mismatch; two
					// results with the same flag tie.
					case SortTypeEnum.CapitalizationAgreement:
						if (result1.HasCapitalizationMismatch != result2.HasCapitalizationMismatch)
						{
							if (!result1.HasCapitalizationMismatch)
							{
								return sortRule.LessThan;
							}
							return sortRule.GreaterThan;
						}
						break;

					// Applies only to two different lexemes of the same parteme. The higher
					// Frequency goes first, then the earlier position in the parteme's Lexemes
					// array. Example: frequencies 10 and 3 give LessThan whatever the positions.
					case SortTypeEnum.LexemeInPartemeOrder:
						if (result1.Lexeme != null && result2.Lexeme != null && result1.Lexeme != result2.Lexeme && result1.Lexeme.ParentParteme == result2.Lexeme.ParentParteme)
						{
							Lexeme lexeme1 = result1.Lexeme;
							Lexeme lexeme2 = result2.Lexeme;
							if (lexeme1.Frequency > lexeme2.Frequency)
							{
								return sortRule.LessThan;
							}
							else if (lexeme1.Frequency < lexeme2.Frequency)
							{
								return sortRule.GreaterThan;
							}
							int index1 = Array.IndexOf(lexeme1.ParentParteme.Lexemes, lexeme1);
							int index2 = Array.IndexOf(lexeme2.ParentParteme.Lexemes, lexeme2);
							if (index1 >= 0)
							{
								if (index2 < 0)
								{
									return sortRule.LessThan;
								}
								if (index1 < index2)
								{
									return sortRule.LessThan;
								}
								return sortRule.GreaterThan;
							}
							if (index2 >= 0)
							{
								return sortRule.GreaterThan;
							}
						}
						break;

					// Applies only to different partemes whose SafetyLabel values are equal by
					// ordinal comparison; then the more frequent parteme goes first. Pairs with
					// different labels are left to later rules.
					case SortTypeEnum.PartemeInLemmaOrder:
							if (result1.Lexeme != null && result2.Lexeme != null)
							{
								Parteme parteme1 = result1.Lexeme.ParentParteme;
								Parteme parteme2 = result2.Lexeme.ParentParteme;
								if (parteme1 != parteme2 && string.CompareOrdinal(parteme1.SafetyLabel, parteme2.SafetyLabel) == 0)
								{
									if (parteme1.Frequency > parteme2.Frequency)
									{
										return sortRule.LessThan;
									}
									else if (parteme1.Frequency < parteme2.Frequency)
									{
										return sortRule.GreaterThan;
									}
								}
							}
							break;

					// When both results have lexemes, the higher parteme frequency goes first;
					// each lexeme is expected to have a parent parteme.
					case SortTypeEnum.PartemeFrequency:
						if (result1.Lexeme != null && result2.Lexeme != null)
						{
							Parteme parteme1 = result1.Lexeme.ParentParteme;
							Parteme parteme2 = result2.Lexeme.ParentParteme;
							if (parteme1.Frequency > parteme2.Frequency)
							{
								return sortRule.LessThan;
							}
							else if (parteme1.Frequency < parteme2.Frequency)
							{
								return sortRule.GreaterThan;
							}
						}
						break;

					// Within one parteme, uses lexeme frequency and then array position, as
					// LexemeInPartemeOrder does. Across partemes, compares the raw frequency that
					// each parteme reports for its own lexeme, higher first.
					case SortTypeEnum.LexemeFrequency:
						if (result1.Lexeme != null && result2.Lexeme != null)
						{
							Parteme parteme1 = result1.Lexeme.ParentParteme;
							Parteme parteme2 = result2.Lexeme.ParentParteme;
							if (parteme1 == parteme2)
							{
								Lexeme lexeme1 = result1.Lexeme;
								Lexeme lexeme2 = result2.Lexeme;
								if (lexeme1.Frequency > lexeme2.Frequency)
								{
									return sortRule.LessThan;
								}
								else if (lexeme1.Frequency < lexeme2.Frequency)
								{
									return sortRule.GreaterThan;
								}
								int index1 = Array.IndexOf(lexeme1.ParentParteme.Lexemes, lexeme1);
								int index2 = Array.IndexOf(lexeme2.ParentParteme.Lexemes, lexeme2);
								if (index1 >= 0)
								{
									if (index2 < 0)
									{
										return sortRule.LessThan;
									}
									if (index1 < index2)
									{
										return sortRule.LessThan;
									}
									return sortRule.GreaterThan;
								}
								if (index2 >= 0)
								{
									return sortRule.GreaterThan;
								}
							}
							else
							{
								int freq1 = parteme1.GetRawLexemeFrequency(result1.Lexeme);
								int freq2 = parteme2.GetRawLexemeFrequency(result2.Lexeme);
								if (freq1 > freq2)
								{
									return sortRule.LessThan;
								}
								if (freq1 < freq2)
								{
									return sortRule.GreaterThan;
								}
							}
						}
						break;

					// Looks only at the first irregular of each parteme. Partemes with irregulars
					// go first, then InflectionType in ascending, culture-sensitive string.Compare
					// order.
					case SortTypeEnum.Irregular:
						if (result1.Lexeme != null && result2.Lexeme != null)
						{
							Parteme parteme1 = result1.Lexeme.ParentParteme;
							Parteme parteme2 = result2.Lexeme.ParentParteme;
							if (parteme1.IrregularCount > 0)
							{
								if (parteme2.IrregularCount > 0)
								{
									Irregular irregular1 = parteme1.Irregulars[0];
									Irregular irregular2 = parteme2.Irregulars[0];
									int comparison = string.Compare(irregular1.InflectionType, irregular2.InflectionType);
									if (comparison < 0)
									{
										return sortRule.LessThan;
									}
									if (comparison > 0)
									{
										return sortRule.GreaterThan;
									}
								}
								else
								{
									return sortRule.LessThan;
								}
							}
							else if (parteme2.IrregularCount > 0)
							{
								return sortRule.GreaterThan;
							}
						}
						break;

					// Uses the same shape on the Pronunciation string of the first phonology
					// entry.
					case SortTypeEnum.Phonology:
						if (result1.Lexeme != null && result2.Lexeme != null)
						{
							Parteme parteme1 = result1.Lexeme.ParentParteme;
							Parteme parteme2 = result2.Lexeme.ParentParteme;
							if (parteme1.PhonologyCount > 0)
							{
								if (parteme2.PhonologyCount > 0)
								{
									Phonology phonology1 = parteme1.Phonologies[0];
									Phonology phonology2 = parteme2.Phonologies[0];
									int comparison = string.Compare(phonology1.Pronunciation, phonology2.Pronunciation);
									if (comparison < 0)
									{
										return sortRule.LessThan;
									}
									if (comparison > 0)
									{
										return sortRule.GreaterThan;
									}
								}
								else
								{
									return sortRule.LessThan;
								}
							}
							else if (parteme2.PhonologyCount > 0)
							{
								return sortRule.GreaterThan;
							}
						}
						break;

					// Fewer syllables in the first phonology entry go first, and a parteme without
					// phonology goes after one that has it. Example: 2 and 3 syllables give -1 and
					// the rule's LessThan.
					case SortTypeEnum.SyllableCount:
						if (result1.Lexeme != null && result2.Lexeme != null)
						{
							Parteme parteme1 = result1.Lexeme.ParentParteme;
							Parteme parteme2 = result2.Lexeme.ParentParteme;
							if (parteme1.PhonologyCount > 0)
							{
								if (parteme2.PhonologyCount > 0)
								{
									Phonology phonology1 = parteme1.Phonologies[0];
									Phonology phonology2 = parteme2.Phonologies[0];
									int comparison = phonology1.SyllableCount - phonology2.SyllableCount;
									if (comparison < 0)
									{
										return sortRule.LessThan;
									}
									if (comparison > 0)
									{
										return sortRule.GreaterThan;
									}
								}
								else
								{
									return sortRule.LessThan;
								}
							}
							else if (parteme2.PhonologyCount > 0)
							{
								return sortRule.GreaterThan;
							}
						}
						break;

					// The sense with more symbols goes first; both results must have a Sense.
					case SortTypeEnum.SymbolCount:
						if (result1.Sense.SymbolCount > result2.Sense.SymbolCount)
						{
							return sortRule.LessThan;
						}
						if (result1.Sense.SymbolCount < result2.Sense.SymbolCount)
						{
							return sortRule.GreaterThan;
						}
						break;

					// The sense with more audio entries goes first; the VideoCount case below
					// works the same way.
					case SortTypeEnum.AudioCount:
						{
							int soundFileCount1 = result1.Sense.AudioCount;
							int soundFileCount2 = result2.Sense.AudioCount;
							if (soundFileCount1 > soundFileCount2)
							{
								return sortRule.LessThan;
							}
							if (soundFileCount1 < soundFileCount2)
							{
								return sortRule.GreaterThan;
							}
							break;
						}

					// A result without a lexeme counts as zero audio entries instead of failing.
					case SortTypeEnum.PartemeAudioCount:
						{
							int soundFileCount1 = result1.Lexeme != null ? result1.Lexeme.ParentParteme.AudioCount : 0;
							int soundFileCount2 = result2.Lexeme != null ? result2.Lexeme.ParentParteme.AudioCount : 0;
							if (soundFileCount1 > soundFileCount2)
							{
								return sortRule.LessThan;
							}
							if (soundFileCount1 < soundFileCount2)
							{
								return sortRule.GreaterThan;
							}
							break;
						}

					case SortTypeEnum.VideoCount:
						{
							int soundFileCount1 = result1.Sense.VideoCount;
							int soundFileCount2 = result2.Sense.VideoCount;
							if (soundFileCount1 > soundFileCount2)
							{
								return sortRule.LessThan;
							}
							if (soundFileCount1 < soundFileCount2)
							{
								return sortRule.GreaterThan;
							}
							break;
						}

					// The symbol with more tags goes first; both results must have a symbol.
					case SortTypeEnum.SymbolTagCount:
						if (symbol1.TagCount > symbol2.TagCount)
						{
							return sortRule.LessThan;
						}
						if (symbol1.TagCount < symbol2.TagCount)
						{
							return sortRule.GreaterThan;
						}
						break;

					// The entity result1 carries decides what is counted: a symbol's sense count,
					// otherwise the lexeme's parteme lexeme count, otherwise the audio or video
					// sense count. result2 is expected to carry the same kind of entity, because
					// its lexeme, audio or video is read without a null check. Larger counts go
					// first.
					case SortTypeEnum.SenseCount:
						if (symbol1 == null)
						{
							if (result1.Lexeme != null)
							{
								Parteme parteme1 = result1.Lexeme.ParentParteme;
								Parteme parteme2 = result2.Lexeme.ParentParteme;

								if (parteme1.LexemeCount > parteme2.LexemeCount)
								{
									return sortRule.LessThan;
								}
								if (parteme1.LexemeCount < parteme2.LexemeCount)
								{
									return sortRule.GreaterThan;
								}
							}
							else if (result1.Audio != null)
							{
								int senseCount1 = result1.Audio.SenseCount;
								int senseCount2 = result2.Audio.SenseCount;
								if (senseCount1 > senseCount2)
								{
									return sortRule.LessThan;
								}
								if (senseCount1 < senseCount2)
								{
									return sortRule.GreaterThan;
								}
							}
							else if (result1.Video != null)
							{
								int senseCount1 = result1.Video.SenseCount;
								int senseCount2 = result2.Video.SenseCount;
								if (senseCount1 > senseCount2)
								{
									return sortRule.LessThan;
								}
								if (senseCount1 < senseCount2)
								{
									return sortRule.GreaterThan;
								}
							}
						}
						else
						{
							if (symbol1.SenseCount > symbol2.SenseCount)
							{
								return sortRule.LessThan;
							}
							if (symbol1.SenseCount < symbol2.SenseCount)
							{
								return sortRule.GreaterThan;
							}
						}
						break;

					// Builds one comparable string per result. A sense joins its simple labels
					// with " | "; when it has none, the amalgamated list is used and wrapped in
					// angle brackets, so inferred labels sort apart from direct ones. Example:
					// labels a and b give "a | b"; only amalgamated c gives "<c>". The strings
					// compare ordinally, and result2 must also have a Sense.
					case SortTypeEnum.SenseLabels:
						if (result1.Sense != null)
						{
							Sense sense1 = result1.Sense;
							Sense sense2 = result2.Sense;
							bool partial1 = false;
							string[] labels1 = sense1.GetSimpleLabels(ActiveLanguage);
							if (labels1.Length == 0)
							{
								partial1 = true;
								labels1 = sense1.GetAmalgamatedLabelList(null, ActiveLanguage).ToArray();
							}
							string label1 = string.Join(" | ", labels1);
							// An empty amalgamated list stays an empty string rather than becoming
							// a pair of brackets.
							if (partial1 && labels1.Length > 0)
							{
								label1 = "<" + label1 + ">";
							}
							bool partial2 = false;
							string[] labels2 = sense2.GetSimpleLabels(ActiveLanguage);
							if (labels2.Length == 0)
							{
								partial2 = true;
								labels2 = sense2.GetAmalgamatedLabelList(null, ActiveLanguage).ToArray();
							}
							string label2 = string.Join(" | ", labels2);
							if (partial2 && labels2.Length > 0)
							{
								label2 = "<" + label2 + ">";
							}
							int comparison = string.CompareOrdinal(label1, label2);
							if (comparison < 0)
							{
								return sortRule.LessThan;
							}
							if (comparison > 0)
							{
								return sortRule.GreaterThan;
							}
						}
						else if (symbol1 != null)
						{
							// For withSenseSet, sort the labels at the parent symbol level, instead of trying to first collapse it to a set.
							List<string> labels1 = null;
							// A symbol without amalgamated labels keeps a null string, which
							// ordinal comparison places before any label string. A symbol whose
							// senses are only partly labeled gets " PARTIAL" inserted as its first
							// label.
							string label1 = null;
							if (symbol1.HasAllAmalgamatedSenseLabels(ActiveLanguage))
							{
								labels1 = symbol1.GetAmalgamatedLabelList(ActiveLanguage);
								label1 = string.Join(" | ", labels1.ToArray());
							}
							else if (symbol1.HasSomeAmalgamatedSenseLabels(ActiveLanguage))
							{
								labels1 = symbol1.GetAmalgamatedLabelList(ActiveLanguage);
								labels1.Insert(0, " PARTIAL");
								label1 = string.Join(" | ", labels1.ToArray());
							}
							List<string> labels2 = null;
							string label2 = null;
							if (symbol2.HasAllAmalgamatedSenseLabels(ActiveLanguage))
							{
								labels2 = symbol2.GetAmalgamatedLabelList(ActiveLanguage);
								label2 = string.Join(" | ", labels2.ToArray());
							}
							else if (symbol2.HasSomeAmalgamatedSenseLabels(ActiveLanguage))
							{
								labels2 = symbol2.GetAmalgamatedLabelList(ActiveLanguage);
								labels2.Insert(0, " PARTIAL");
								label2 = string.Join(" | ", labels2.ToArray());
							}
							int comparison = string.CompareOrdinal(label1, label2);
							if (comparison < 0)
							{
								return sortRule.LessThan;
							}
							if (comparison > 0)
							{
								return sortRule.GreaterThan;
							}
						}
						else
						{
							// With neither sense nor symbol, audio labels are used, otherwise
							// video labels. If result1 has neither, the rule is skipped. result2
							// is expected to carry the same kind of token as result1.
							Token token1 = result1.Audio;
							Token token2 = result2.Audio;
							if (token1 == null)
							{
								token1 = result1.Video;
								token2 = result2.Video;
								if (token1 == null)
								{
									break;
								}
							}
							// For withSenseSet, sort the labels at the parent symbol level, instead of trying to first collapse it to a set.
							List<string> labels1 = null;
							string label1 = null;
							if (token1.HasAllAmalgamatedSenseLabels(ActiveLanguage))
							{
								labels1 = token1.GetAmalgamatedLabelList(ActiveLanguage);
								label1 = string.Join(" | ", labels1.ToArray());
							}
							else if (token1.HasSomeAmalgamatedSenseLabels(ActiveLanguage))
							{
								labels1 = token1.GetAmalgamatedLabelList(ActiveLanguage);
								labels1.Insert(0, " PARTIAL");
								label1 = string.Join(" | ", labels1.ToArray());
							}
							List<string> labels2 = null;
							string label2 = null;
							if (token2.HasAllAmalgamatedSenseLabels(ActiveLanguage))
							{
								labels2 = token2.GetAmalgamatedLabelList(ActiveLanguage);
								label2 = string.Join(" | ", labels2.ToArray());
							}
							else if (token2.HasSomeAmalgamatedSenseLabels(ActiveLanguage))
							{
								labels2 = token2.GetAmalgamatedLabelList(ActiveLanguage);
								labels2.Insert(0, " PARTIAL");
								label2 = string.Join(" | ", labels2.ToArray());
							}
							int comparison = string.CompareOrdinal(label1, label2);
							if (comparison < 0)
							{
								return sortRule.LessThan;
							}
							if (comparison > 0)
							{
								return sortRule.GreaterThan;
							}
						}
						break;

					// The parteme with more lexemes goes first, and a result without a lexeme
					// counts as zero.
					case SortTypeEnum.PartemeLexemeCount:
						{
							int count1 = (result1.Lexeme == null) ? 0 : result1.Lexeme.ParentParteme.LexemeCount;
							int count2 = (result2.Lexeme == null) ? 0 : result2.Lexeme.ParentParteme.LexemeCount;

							if (count1 > count2)
							{
								return sortRule.LessThan;
							}
							if (count1 < count2)
							{
								return sortRule.GreaterThan;
							}
							break;
						}

					// Counts the sense's lexemes in the active language, more first; a missing
					// sense counts as zero.
					case SortTypeEnum.SenseLexemeCount:
						{
							Sense sense1 = result1.Sense;
							Sense sense2 = result2.Sense;
							int count1 = sense1 == null ? 0 : sense1.GetLexemeCount(ActiveLanguage);
							int count2 = sense2 == null ? 0 : sense2.GetLexemeCount(ActiveLanguage);
							if (count1 > count2)
							{
								return sortRule.LessThan;
							}
							if (count1 < count2)
							{
								return sortRule.GreaterThan;
							}
							break;
						}

					// More tags go first. This case and the parteme, audio and video cases below
					// read their entity without a null check, so the results must carry it.
					case SortTypeEnum.SenseTagCount:
						if (result1.Sense.TagCount > result2.Sense.TagCount)
						{
							return sortRule.LessThan;
						}
						if (result1.Sense.TagCount < result2.Sense.TagCount)
						{
							return sortRule.GreaterThan;
						}
						break;

					case SortTypeEnum.PartemeTagCount:
						if (result1.Lexeme.ParentParteme.TagCount > result2.Lexeme.ParentParteme.TagCount)
						{
							return sortRule.LessThan;
						}
						if (result1.Lexeme.ParentParteme.TagCount < result2.Lexeme.ParentParteme.TagCount)
						{
							return sortRule.GreaterThan;
						}
						break;

					case SortTypeEnum.AudioTagCount:
						if (result1.Audio.TagCount > result2.Audio.TagCount)
						{
							return sortRule.LessThan;
						}
						if (result1.Audio.TagCount < result2.Audio.TagCount)
						{
							return sortRule.GreaterThan;
						}
						break;

					case SortTypeEnum.VideoTagCount:
						if (result1.Video.TagCount > result2.Video.TagCount)
						{
							return sortRule.LessThan;
						}
						if (result1.Video.TagCount < result2.Video.TagCount)
						{
							return sortRule.GreaterThan;
						}
						break;

					// Sense descriptions compare with culture-sensitive CompareTo in ascending
					// order, and a sense without a description goes after one that has it. Both
					// results must have a Sense.
					case SortTypeEnum.SenseDescription:
						{
							Sense sense1 = result1.Sense;
							Sense sense2 = result2.Sense;
							if (sense1.Description != null)
							{
								if (sense2.Description != null)
								{
									int comp2 = sense1.Description.CompareTo(sense2.Description);
									if (comp2 != 0)
									{
										if (comp2 >= 0)
										{
											return sortRule.GreaterThan;
										}
										return sortRule.LessThan;
									}
								}
								else
								{
									return sortRule.LessThan;
								}
							}
							else if (sense2.Description != null)
							{
								return sortRule.GreaterThan;
							}
							break;
						}

					// The higher rating goes first.
					case SortTypeEnum.Rating:
						if (result1.Rating > result2.Rating)
						{
							return sortRule.LessThan;
						}
						if (result1.Rating < result2.Rating)
						{
							return sortRule.GreaterThan;
						}
						break;

					// The higher MatchScore goes first; score precision is kept, unlike the banded
					// MatchClass case.
					case SortTypeEnum.MatchScore:
						if (result1.MatchScore > result2.MatchScore)
						{
							return sortRule.LessThan;
						}
						if (result1.MatchScore < result2.MatchScore)
						{
							return sortRule.GreaterThan;
						}
						break;

					// Scores above 4.8 count as perfect. When result1 is perfect, the higher of
					// the two scores goes first. Otherwise result1 loses only when result2 is
					// above 4.8, and two non-perfect scores tie here. Example: 5.0 against 4.9
					// gives LessThan; 4.5 against 4.2 falls through.
					case SortTypeEnum.MatchPerfect:
						if (result1.MatchScore > 4.8)
						{
							// Put perfect matches above near-perfect matches.
							if (result1.MatchScore > result2.MatchScore)
							{
								return sortRule.LessThan;
							}
							if (result1.MatchScore < result2.MatchScore)
							{
								return sortRule.GreaterThan;
							}
						}
						else
						{
							// Put perfect matches above near-perfect matches.
							if (result2.MatchScore > 4.8)
							{
								return sortRule.GreaterThan;
							}
						}
						break;

					// Places each score in a band (at least 4.8, at least 4.0, at least 3.0, or
					// below) and ranks higher bands first; scores in the same band tie. Example:
					// 4.5 against 3.2 puts result1 in the second band and result2 in the third,
					// giving LessThan.
					case SortTypeEnum.MatchClass:
						// This sort class reports search results and approximate or similar matches as equal.
						if (result1.MatchScore >= 4.8)
						{
							if (result2.MatchScore < 4.8)
							{
								return sortRule.LessThan;
							}
						}
						else if (result1.MatchScore >= 4.0)
						{
							if (result2.MatchScore < 4.0)
							{
								return sortRule.LessThan;
							}
							if (result2.MatchScore >= 4.8)
							{
								return sortRule.GreaterThan;
							}
						}
						else if (result1.MatchScore >= 3.0)
						{
							if (result2.MatchScore < 3.0)
							{
								return sortRule.LessThan;
							}
							if (result2.MatchScore >= 4.0)
							{
								return sortRule.GreaterThan;
							}
						}
						else if (result2.MatchScore >= 3.0)
						{
							return sortRule.GreaterThan;
						}
						break;

					// Compares the lowest-index Library tag of each result's symbol, so both
					// results need a symbol. A result without a Library tag goes after one that
					// has it.
					case SortTypeEnum.Library:
						{
							int comp = CompareTagsByIndex(GetBestTag(symbol1.Tags, TagTypeEnum.Library), GetBestTag(symbol2.Tags, TagTypeEnum.Library));
							if (comp != 0)
							{
								if (comp >= 0)
								{
									return sortRule.GreaterThan;
								}
								return sortRule.LessThan;
							}
							break;
						}

					// Part of speech compares as its enum integer, lower first, and a missing
					// lexeme goes last.
					case SortTypeEnum.PartemePOS:
						if (result1.Lexeme == null)
						{
							if (result2.Lexeme != null)
							{
								return sortRule.GreaterThan;
							}
						}
						else
						{
							if (result2.Lexeme == null)
							{
								return sortRule.LessThan;
							}
							int comp = (int)result1.Lexeme.ParentParteme.POS - (int)result2.Lexeme.ParentParteme.POS;
							if (comp < 0)
							{
								return sortRule.LessThan;
							}
							if (comp > 0)
							{
								return sortRule.GreaterThan;
							}
						}
						break;

					// The qualifier compares through its ToString text with culture-sensitive
					// string.Compare.
					case SortTypeEnum.Qualifier:
						if (result1.Lexeme == null)
						{
							if (result2.Lexeme != null)
							{
								return sortRule.GreaterThan;
							}
						}
						else
						{
							if (result2.Lexeme == null)
							{
								return sortRule.LessThan;
							}
							int comp = string.Compare(result1.Lexeme.ParentParteme.Qualifier.ToString(), result2.Lexeme.ParentParteme.Qualifier.ToString());
							if (comp < 0)
							{
								return sortRule.LessThan;
							}
							if (comp > 0)
							{
								return sortRule.GreaterThan;
							}
						}
						break;

					// Finds the best tag of the rule's tag class on the entity chosen by TagFocus,
					// then ranks by that tag's index and membership. On a tie with tag1 present,
					// the Plus variant also compares by value, membership or relation, depending
					// on tag1's kind. The rule's TagCore must be a TagClass for the cast.
					case SortTypeEnum.TagClass:
					case SortTypeEnum.TagClassPlus:
						{
							Tag tag1 = GetBestMatchingTag(GetTags(result1, sortRule.TagFocus), (TagClass)sortRule.TagCore);
							Tag tag2 = GetBestMatchingTag(GetTags(result2, sortRule.TagFocus), (TagClass)sortRule.TagCore);
							int comp = CompareTagsByIndex(tag1, tag2);
							if (comp != 0)
							{
								if (comp >= 0)
								{
									return sortRule.GreaterThan;
								}
								return sortRule.LessThan;
							}

							if (sortRule.SortType == SortTypeEnum.TagClassPlus && tag1 != null)
							{
								if (tag1 is ValueTag)
								{
									comp = CompareTagsByAlphabeticValue(tag1, tag2);
								}
								else if (tag1 is MembershipTag || tag2 is MembershipTag)
								{
									comp = CompareTagsByMembership(tag1, tag2);
								}
								else if (tag1 is RelationTag)
								{
									comp = CompareTagsByRelation(tag1, tag2);
								}
								else if (tag1 is RelationTag)
								{
									comp = CompareTagsByToken(tag1, tag2);
								}
								if (comp != 0)
								{
									if (comp >= 0)
									{
										return sortRule.GreaterThan;
									}
									return sortRule.LessThan;
								}
							}

							break;
						}

					// Ranks only by whether each result has a tag that exactly matches the rule's
					// Tag.
					case SortTypeEnum.ExactTag:
						{
							Tag tag1 = TagBoss.GetExactTagFromTag(GetTags(result1, sortRule.TagFocus), sortRule.Tag);
							Tag tag2 = TagBoss.GetExactTagFromTag(GetTags(result2, sortRule.TagFocus), sortRule.Tag);
							int comp = CompareTagsByExistence(tag1, tag2);
							if (comp != 0)
							{
								if (comp >= 0)
								{
									return sortRule.GreaterThan;
								}
								return sortRule.LessThan;
							}
							break;
						}

					// These six types all find the tag for the rule's core among the focused tags
					// and then differ in how they rank the two tags. ExactTagCore uses presence
					// alone; its Plus variant adds a value, membership or relation comparison on a
					// tie. The other four apply their single comparer, which itself puts present
					// tags first.
					case SortTypeEnum.ExactTagCore:
					case SortTypeEnum.ExactTagCorePlus:
					case SortTypeEnum.AlphabeticValue:
					case SortTypeEnum.NumericValue:
					case SortTypeEnum.Membership:
					case SortTypeEnum.Relation:
						{
							Tag tag1 = TagBoss.GetTagFromTagCore(GetTags(result1, sortRule.TagFocus), sortRule.TagCore);
							Tag tag2 = TagBoss.GetTagFromTagCore(GetTags(result2, sortRule.TagFocus), sortRule.TagCore);
							int comp = 0;
							if (sortRule.SortType == SortTypeEnum.ExactTagCore)
							{
								comp = CompareTagsByExistence(tag1, tag2);
							}
							else if (sortRule.SortType == SortTypeEnum.ExactTagCorePlus)
							{
								comp = CompareTagsByExistence(tag1, tag2);
								if (comp != 0)
								{
									if (comp >= 0)
									{
										return sortRule.GreaterThan;
									}
									return sortRule.LessThan;
								}
								if (tag1 != null)
								{
									if (tag1 is ValueTag)
									{
										comp = CompareTagsByAlphabeticValue(tag1, tag2);
									}
									else if (tag1 is MembershipTag || tag2 is MembershipTag)
									{
										comp = CompareTagsByMembership(tag1, tag2);
									}
									else if (tag1 is RelationTag)
									{
										comp = CompareTagsByRelation(tag1, tag2);
									}
								}
							}
							else if (sortRule.SortType == SortTypeEnum.Membership)
							{
								comp = CompareTagsByMembership(tag1, tag2);
							}
							else if (sortRule.SortType == SortTypeEnum.AlphabeticValue)
							{
								comp = CompareTagsByAlphabeticValue(tag1, tag2);
							}
							else if (sortRule.SortType == SortTypeEnum.NumericValue)
							{
								comp = CompareTagsByNumericValue(tag1, tag2);
							}
							else if (sortRule.SortType == SortTypeEnum.Relation)
							{
								comp = CompareTagsByRelation(tag1, tag2);
							}
							if (comp != 0)
							{
								if (comp >= 0)
								{
									return sortRule.GreaterThan;
								}
								return sortRule.LessThan;
							}
							break;
						}

					// Matches tags of the rule's core, or tags whose parents descend from it, then
					// ranks by index and, for the Plus variant, by tag details.
					case SortTypeEnum.FamilyTagCore:
					case SortTypeEnum.FamilyTagCorePlus:
						{
							Tag tag1 = GetMatchingFamilyTag(GetTags(result1, sortRule.TagFocus), sortRule.TagCore);
							Tag tag2 = GetMatchingFamilyTag(GetTags(result2, sortRule.TagFocus), sortRule.TagCore);
							int comp = CompareTagsByIndex(tag1, tag2);
							if (comp != 0)
							{
								if (comp >= 0)
								{
									return sortRule.GreaterThan;
								}
								return sortRule.LessThan;
							}

							if (sortRule.SortType == SortTypeEnum.FamilyTagCorePlus && tag1 != null)
							{
								if (tag1 is ValueTag)
								{
									comp = CompareTagsByAlphabeticValue(tag1, tag2);
								}
								else if (tag1 is MembershipTag || tag2 is MembershipTag)
								{
									comp = CompareTagsByMembership(tag1, tag2);
								}
								else if (tag1 is RelationTag)
								{
									comp = CompareTagsByRelation(tag1, tag2);
								}
								if (comp != 0)
								{
									if (comp >= 0)
									{
										return sortRule.GreaterThan;
									}
									return sortRule.LessThan;
								}
							}

							break;
						}

					// These two types search beyond the result's own entity. For a pair of
					// lexemes, the Symbol variant scans each parteme's lexemes, their senses and
					// those senses' symbols for a family tag, while the Sense variant scans only
					// the lexemes' senses. In each scan the first match found is kept.
					case SortTypeEnum.SymbolFamilyTagCorePlus:
					case SortTypeEnum.SenseFamilyTagCorePlus:
						{
							Tag tag1 = null;
							Tag tag2 = null;
							if (sortRule.SortType == SortTypeEnum.SymbolFamilyTagCorePlus)
							{
								if (result1.Lexeme != null && result2.Lexeme != null)
								{
									Parteme parteme1 = result1.Lexeme.ParentParteme;
									Parteme parteme2 = result2.Lexeme.ParentParteme;
									if (parteme1.LexemeCount > 0)
									{
										foreach (Lexeme lexeme in parteme1.Lexemes)
										{
											Sense sense = lexeme.Sense;
											if (sense != null && sense.SymbolCount > 0)
											{
												foreach (Symbol symbol in sense.Symbols)
												{
													tag1 = GetMatchingFamilyTag(symbol.Tags, sortRule.TagCore);
													if (tag1 != null)
														break;
												}
											}
											if (tag1 != null)
												break;
										}
									}
									if (parteme2.LexemeCount > 0)
									{
										foreach (Lexeme lexeme in parteme2.Lexemes)
										{
											Sense sense = lexeme.Sense;
											if (sense != null && sense.SymbolCount > 0)
											{
												foreach (Symbol symbol in sense.Symbols)
												{
													tag2 = GetMatchingFamilyTag(symbol.Tags, sortRule.TagCore);
													if (tag2 != null)
														break;
												}
											}
											if (tag2 != null)
												break;
										}
									}
								}
								else if (result1.Sense != null || result2.Sense != null)
								{
									// Without two lexemes, the Symbol variant scans each sense's
									// symbols instead, and a side without a sense keeps a null
									// tag.
									Sense sense1 = result1.Sense;
									Sense sense2 = result2.Sense;
									if (sense1 != null && sense1.SymbolCount > 0)
									{
										foreach (Symbol symbol in sense1.Symbols)
										{
											tag1 = GetMatchingFamilyTag(symbol.Tags, sortRule.TagCore);
											if (tag1 != null)
												break;
										}
									}
									if (sense2 != null && sense2.SymbolCount > 0)
									{
										foreach (Symbol symbol in sense2.Symbols)
										{
											tag2 = GetMatchingFamilyTag(symbol.Tags, sortRule.TagCore);
											if (tag2 != null)
												break;
										}
									}
								}
							}
							else if (sortRule.SortType == SortTypeEnum.SenseFamilyTagCorePlus)
							{
								if (result1.Lexeme != null && result2.Lexeme != null)
								{
									Parteme parteme1 = result1.Lexeme.ParentParteme;
									Parteme parteme2 = result2.Lexeme.ParentParteme;
									if (parteme1.LexemeCount > 0)
									{
										foreach (Lexeme lexeme in parteme1.Lexemes)
										{
											if (lexeme.Sense != null)
											{
												tag1 = GetMatchingFamilyTag(lexeme.Sense.Tags, sortRule.TagCore);
												if (tag1 != null)
													break;
											}
										}
									}
									if (parteme2.LexemeCount > 0)
									{
										foreach (Lexeme lexeme in parteme2.Lexemes)
										{
											if (lexeme.Sense != null)
											{
												tag2 = GetMatchingFamilyTag(lexeme.Sense.Tags, sortRule.TagCore);
												if (tag2 != null)
													break;
											}
										}
									}
								}
								else if (symbol1 != null || symbol2 != null)
								{
									// Without two lexemes, the Sense variant scans each symbol's
									// senses. When the rule's tag has a default parent named
									// Label, the tag's full name is instead read as an ISO
									// language name, and each symbol's amalgamated labels for that
									// language are joined and compared ordinally. A symbol with
									// senses goes before one without, and one with labels before
									// one with none.
									if (sortRule.TagCore.DefaultParent.Name == "Label")
									{
										// When Label is amalgamated from Sense to Symbol, the default language sort order is preempted by using an alphabetical sort of all labels in all senses.
										if (symbol1 != null && symbol1.SenseCount > 0)
										{
											string name = sortRule.TagCore.FullName;
											Language condition = ParentModel.CultureBoss.GetLanguageFromISOLanguageName(name, fallbackToBaseLanguage: false);
											List<string> allLabels1 = symbol1.GetAmalgamatedLabelList(SenseLabelSortEnum.UseSenseOrder, condition);
											if (symbol2 != null && symbol2.SenseCount > 0)
											{
												List<string> allLabels2 = symbol2.GetAmalgamatedLabelList(SenseLabelSortEnum.UseSenseOrder, condition);
												if (allLabels1.Count > 0)
												{
													if (allLabels2.Count > 0)
													{
														string allLabel1 = string.Join(" | ", allLabels1.ToArray());
														string allLabel2 = string.Join(" | ", allLabels2.ToArray());
														int comparison = string.CompareOrdinal(allLabel1, allLabel2);
														if (comparison < 0)
														{
															return sortRule.LessThan;
														}
														if (comparison > 0)
														{
															return sortRule.GreaterThan;
														}
													}
													else
													{
														return sortRule.LessThan;
													}
												}
												else if (allLabels2.Count > 0)
												{
													return sortRule.GreaterThan;
												}
											}
											else
											{
												return sortRule.LessThan;
											}
										}
										else
										{
											if (symbol2 != null && symbol2.SenseCount > 0)
											{
												return sortRule.GreaterThan;
											}
										}
									}
									else
									{
										// For any other tag, each sense of each symbol is
										// searched, and the first match is kept.
										if (symbol1 != null && symbol1.SenseCount > 0)
										{
											foreach (Sense sense in symbol1.Senses)
											{
												tag1 = GetMatchingFamilyTag(sense.Tags, sortRule.TagCore);
												if (tag1 != null)
													break;
											}
										}
										if (symbol2 != null && symbol2.SenseCount > 0)
										{
											foreach (Sense sense in symbol2.Senses)
											{
												tag2 = GetMatchingFamilyTag(sense.Tags, sortRule.TagCore);
												if (tag2 != null)
													break;
											}
										}
									}
								}
							}
							// After the searches, the found tags rank by index and then by value,
							// membership or relation, as in the other Plus types.
							int comp = CompareTagsByIndex(tag1, tag2);
							if (comp != 0)
							{
								if (comp >= 0)
								{
									return sortRule.GreaterThan;
								}
								return sortRule.LessThan;
							}

							if (sortRule.SortType == SortTypeEnum.SenseFamilyTagCorePlus || sortRule.SortType == SortTypeEnum.SymbolFamilyTagCorePlus)
							{
								if (tag1 != null)
								{
									if (tag1 is ValueTag)
									{
										comp = CompareTagsByAlphabeticValue(tag1, tag2);
									}
									else if (tag1 is MembershipTag || tag2 is MembershipTag)
									{
										comp = CompareTagsByMembership(tag1, tag2);
									}
									else if (tag1 is RelationTag)
									{
										comp = CompareTagsByRelation(tag1, tag2);
									}
									if (comp != 0)
									{
										if (comp >= 0)
										{
											return sortRule.GreaterThan;
										}
										return sortRule.LessThan;
									}
								}
							}

							break;
						}

					// Lexical/style tags only!
					case SortTypeEnum.TagClassStyle:
						{
							// Only the symbols' tags are searched, and only presence counts: a
							// symbol with a matching style tag goes first. A result without a
							// symbol counts as having none, and the rule's TagCore must be a
							// TagClass.
							Tag tag1 = symbol1 != null ? GetMatchingStyleTag(symbol1.Tags, (TagClass)sortRule.TagCore, sortRule.Style) : null;
							Tag tag2 = symbol2 != null ? GetMatchingStyleTag(symbol2.Tags, (TagClass)sortRule.TagCore, sortRule.Style) : null;
							if (tag1 != null)
							{
								if (tag2 == null)
									return sortRule.LessThan;
							}
							else if (tag2 != null)
								return sortRule.GreaterThan;
							break;
						}

					// The lower ResultOrigin goes first. This case returns -1 or 1 directly, so
					// the rule's LessThan and GreaterThan values are not used.
					case SortTypeEnum.Origin:
						if (result1.ResultOrigin < result2.ResultOrigin)
						{
							return -1;
						}
						if (result1.ResultOrigin > result2.ResultOrigin)
						{
							return 1;
						}
						break;

					// A null delegate or a zero result defers to the next rule; a nonzero value is
					// returned unchanged.
					case SortTypeEnum.Custom:
						if (sortRule.OnSortCompare != null)
						{
							int customScore = sortRule.OnSortCompare(result1, result2);
							if (customScore != 0)
							{
								return customScore;
							}
						}
						break;
				}
			}
		}

		// Final tie-break when no rule decides. Results without a symbol come first, ordered among
		// themselves by hash code difference. Results with symbols follow in ascending symbol ID,
		// and equal IDs tie.
		if (symbol1 == null)
		{
			if (symbol2 == null)
			{
				return result1.GetHashCode() - result2.GetHashCode();
			}
			return -1;
		}
		else if (symbol2 == null)
		{
			return 1;
		}

		if (symbol1.ID < symbol2.ID)
		{
			return -1;
		}
		if (symbol1.ID > symbol2.ID)
		{
			return 1;
		}

		return 0;
	}

	/// <summary>
	/// Precomputes integer sort keys so that CompareResults can compare the first one or two tag-
	/// or ID-based rules by number. It must run on the result list before that list is sorted with
	/// CompareResults, because the keys it writes are what scored rules compare. With no rules it
	/// returns at once and touches nothing.
	/// </summary>
	public void ScoreResults(List<SearchResult> resultList, SearchBoss searchBoss)
	{
		if (SortRuleList.Count == 0)
		{
			return;
		}

		// Resets each rule before slots are assigned.
		ResetAll();

		if (searchBoss != null)
		{
			SearchTerm = searchBoss.CurrentSearchTerm;
		}

		// Every slot is cleared first, so a rule scored in an earlier run is not treated as scored
		// now.
		foreach (SortRule sortRule in SortRuleList)
		{
			sortRule.ScoreIndex = 0;
			sortRule.CompareVigorouslyOnTie = false;
		}

		// The next free slot: 1 means Score1, 2 means Score2.
		int index = 1;
		foreach (SortRule sortRule in SortRuleList)
		{
			// Types in this list are never scored and are compared only in CompareResults' switch.
			// Scoring is attempted for every other type, which includes the derived-ID cases,
			// Library, POS and the tag-based types.
			if (sortRule.SortType != SortTypeEnum.SenseID
				&& sortRule.SortType != SortTypeEnum.SymbolID
				&& sortRule.SortType != SortTypeEnum.PartemeID
				&& sortRule.SortType != SortTypeEnum.LexemeID
				&& sortRule.SortType != SortTypeEnum.AudioID
				&& sortRule.SortType != SortTypeEnum.VideoID
				&& sortRule.SortType != SortTypeEnum.Alphabetic
				&& sortRule.SortType != SortTypeEnum.MatchScore
				&& sortRule.SortType != SortTypeEnum.MatchPerfect
				&& sortRule.SortType != SortTypeEnum.MatchClass
				&& sortRule.SortType != SortTypeEnum.Source
				&& sortRule.SortType != SortTypeEnum.Rating
				&& sortRule.SortType != SortTypeEnum.SenseCount
				&& sortRule.SortType != SortTypeEnum.SymbolCount
				&& sortRule.SortType != SortTypeEnum.AudioCount
				&& sortRule.SortType != SortTypeEnum.PartemeAudioCount
				&& sortRule.SortType != SortTypeEnum.VideoCount
				&& sortRule.SortType != SortTypeEnum.SenseLexemeCount
				&& sortRule.SortType != SortTypeEnum.PartemeLexemeCount
				&& sortRule.SortType != SortTypeEnum.SenseTagCount
				&& sortRule.SortType != SortTypeEnum.SymbolTagCount
				&& sortRule.SortType != SortTypeEnum.PartemeTagCount
				&& sortRule.SortType != SortTypeEnum.AudioTagCount
				&& sortRule.SortType != SortTypeEnum.VideoTagCount
				&& sortRule.SortType != SortTypeEnum.SenseDescription
				&& sortRule.SortType != SortTypeEnum.Origin
				&& sortRule.SortType != SortTypeEnum.CapitalizationAgreement
				&& sortRule.SortType != SortTypeEnum.SymbolInSenseOrder
				&& sortRule.SortType != SortTypeEnum.LexemeInPartemeOrder
				&& sortRule.SortType != SortTypeEnum.PartemeInLemmaOrder
				&& sortRule.SortType != SortTypeEnum.PartemeFrequency
				&& sortRule.SortType != SortTypeEnum.LexemeFrequency
				&& sortRule.SortType != SortTypeEnum.TagClassStyle
				&& sortRule.SortType != SortTypeEnum.SenseFamilyTagCorePlus
				&& sortRule.SortType != SortTypeEnum.SymbolFamilyTagCorePlus
				&& sortRule.SortType != SortTypeEnum.PartemeIsCanonical
				&& sortRule.SortType != SortTypeEnum.CanonicalLexemeID
				&& sortRule.SortType != SortTypeEnum.Irregular
				&& sortRule.SortType != SortTypeEnum.Phonology
				&& sortRule.SortType != SortTypeEnum.SyllableCount
				&& sortRule.SortType != SortTypeEnum.SenseLabels
				&& sortRule.SortType != SortTypeEnum.Qualifier
				&& sortRule.SortType != SortTypeEnum.Custom
			)
			{
				// Set when the rule's type has no scoring case. Because the type is the same for
				// every result, this happens on the first result before any key is written, and
				// the rule stays unscored.
				bool needUpdate = false;
				foreach (SearchResult result in resultList)
				{
					Sense sense = result.Sense;
					Symbol symbol = result.Symbol;
					Lexeme lexeme = result.Lexeme;
					Parteme parteme = lexeme != null ? lexeme.ParentParteme : null;
					Audio audio = result.Audio;
					Video video = result.Video;
					// The key a result keeps when its tag-based rule finds no tag.
					int tagIndex = 16777215;
					Tag tag = null;
					Tag[] tags = null;

					switch (sortRule.SortType)
					{
						case SortTypeEnum.SenseSymbolID:
							if (sense != null && sense.DefaultSymbol != null)
							{
								tagIndex = sense.DefaultSymbol.ID;
							}
							else
							{
								// A result without the linked entity gets a key above the no-tag
								// default, so it sorts after real IDs. Example: default symbol IDs
								// 12 and 40 and a sense without one give keys 12, 40 and 99999999.
								tagIndex = 99999999;
							}
							break;

						case SortTypeEnum.SenseAudioID:
							if (sense != null && sense.DefaultAudio != null)
							{
								tagIndex = sense.DefaultAudio.ID;
							}
							else
							{
								tagIndex = 99999999;
							}
							break;

						case SortTypeEnum.SenseVideoID:
							if (sense != null && sense.DefaultVideo != null)
							{
								tagIndex = sense.DefaultVideo.ID;
							}
							else
							{
								tagIndex = 99999999;
							}
							break;

						case SortTypeEnum.PartemeAudioID:
							if (parteme != null && parteme.DefaultAudio != null)
							{
								tagIndex = parteme.DefaultAudio.ID;
							}
							else
							{
								tagIndex = 99999999;
							}
							break;

						case SortTypeEnum.SymbolSenseID:
							if (symbol != null && symbol.DefaultSense != null)
							{
								tagIndex = symbol.DefaultSense.ID;
							}
							else
							{
								tagIndex = 99999999;
							}
							break;

						case SortTypeEnum.AudioSenseID:
							if (audio != null && audio.DefaultSense != null)
							{
								tagIndex = audio.DefaultSense.ID;
							}
							else
							{
								tagIndex = 99999999;
							}
							break;

						case SortTypeEnum.VideoSenseID:
							if (video != null && video.DefaultSense != null)
							{
								tagIndex = video.DefaultSense.ID;
							}
							else
							{
								tagIndex = 99999999;
							}
							break;

						case SortTypeEnum.PartemeSenseID:
							if (lexeme != null && lexeme.ParentParteme.DefaultLexeme != null && lexeme.ParentParteme.DefaultLexeme.Sense != null)
							{
								tagIndex = lexeme.ParentParteme.DefaultLexeme.Sense.ID;
							}
							else
							{
								tagIndex = 99999999;
							}
							break;

						case SortTypeEnum.LexemeSenseID:
							if (lexeme != null && lexeme.Sense != null)
							{
								tagIndex = lexeme.Sense.ID;
							}
							else
							{
								tagIndex = 99999999;
							}
							break;

						case SortTypeEnum.SenseLexemeID:
							Lexeme lex = sense == null ? null : sense.GetDefaultLexeme(ActiveLanguage);
							if (lex != null)
							{
								tagIndex = lex.ID;
							}
							else
							{
								tagIndex = 99999999;
							}
							break;

						case SortTypeEnum.SensePartemeID:
							Lexeme lex2 = sense == null ? null : sense.GetDefaultLexeme(ActiveLanguage);
							if (lex2 != null)
							{
								tagIndex = lex2.ParentParteme.ID;
							}
							else
							{
								tagIndex = 99999999;
							}
							break;

						case SortTypeEnum.AudioPartemeID:
							if (audio != null && audio.DefaultParteme != null)
							{
								tagIndex = audio.DefaultParteme.ID;
							}
							else
							{
								tagIndex = 99999999;
							}
							break;

						case SortTypeEnum.PartemeLexemeID:
							if (lexeme != null && lexeme.ParentParteme.DefaultLexeme != null)
							{
								tagIndex = lexeme.ParentParteme.DefaultLexeme.ID;
							}
							else
							{
								tagIndex = 99999999;
							}
							break;

						case SortTypeEnum.LexemePartemeID:
							if (lexeme != null && lexeme.ParentParteme != null)
							{
								tagIndex = lexeme.ParentParteme.ID;
							}
							else
							{
								tagIndex = 99999999;
							}
							break;

						case SortTypeEnum.Library:
							// Library reads the symbol's tags without a null check, so every
							// result must have a symbol.
							tag = GetBestTag(symbol.Tags, TagTypeEnum.Library);
							break;

						case SortTypeEnum.PartemePOS:
							if (lexeme != null)
							{
								tagIndex = (int)lexeme.ParentParteme.POS;
							}
							else
							{
								tagIndex = 99999999;
							}
							break;

						case SortTypeEnum.TagClass:
						case SortTypeEnum.TagClassPlus:
							// This post-checking only supports atomic tags, because the determination of "first" becomes ambiguous and complicated with trees.
							if (result.Tag != null)
							{
								// A result that carries its own Tag gets no tag here, so it keeps
								// the default key and ties on score with every other such result.
								tag = null;
							}
							else
							{
								tags = GetTags(result, sortRule.TagFocus);
								tag = GetBestMatchingTag(tags, (TagClass)sortRule.TagCore);
							}
							break;

						case SortTypeEnum.ExactTag:
							// This post-checking only supports atomic tags, because the determination of "first" becomes ambiguous and complicated with trees.
							if (result.Tag != null)
							{
								tag = null;
							}
							else
							{
								tags = GetTags(result, sortRule.TagFocus);
								tag = TagBoss.GetExactTagFromTag(tags, sortRule.Tag);
							}
							break;

						case SortTypeEnum.ExactTagCore:
						case SortTypeEnum.ExactTagCorePlus:
						case SortTypeEnum.AlphabeticValue:
						case SortTypeEnum.NumericValue:
						case SortTypeEnum.Membership:
						case SortTypeEnum.Relation:
							// This post-checking only supports atomic tags, because the determination of "first" becomes ambiguous and complicated with trees.
							if (result.Tag != null)
							{
								tag = null;
							}
							else
							{
								tags = GetTags(result, sortRule.TagFocus);
								tag = TagBoss.GetTagFromTagCore(tags, sortRule.TagCore);
							}
							break;

						case SortTypeEnum.FamilyTagCore:
						case SortTypeEnum.FamilyTagCorePlus:
							// This post-checking only supports atomic tags, because the determination of "first" becomes ambiguous and complicated with trees.
							if (result.Tag != null)
							{
								tag = null;
							}
							else
							{
								tags = GetTags(result, sortRule.TagFocus);
								tag = GetMatchingFamilyTag(tags, sortRule.TagCore);
							}
							break;

						default:
							needUpdate = true;
							break;
					}

					if (needUpdate)
					{
						break;
					}

					// A found tag supplies its RawIndexScore as the key in place of the default.
					if (tag != null)
					{
						tagIndex = tag.RawIndexScore;
					}

					// The first scored rule fills Score1 and the second fills Score2, matching the
					// ScoreIndex that CompareResults checks.
					if (index == 1)
					{
						result.Score1 = tagIndex;
					}
					else
					{
						result.Score2 = tagIndex;
					}
				}

				if (!needUpdate)
				{
					// The slot is taken only when every result got a key.
					sortRule.ScoreIndex = index++;
					// Some search types must always compare on tie (in lieu of score), but may also defer to other SortRules.
					if (sortRule.SortType == SortTypeEnum.TagClassPlus
						|| sortRule.SortType == SortTypeEnum.ExactTag
						|| sortRule.SortType == SortTypeEnum.ExactTagCorePlus
						|| sortRule.SortType == SortTypeEnum.FamilyTagCorePlus
						|| sortRule.SortType == SortTypeEnum.Membership
						|| sortRule.SortType == SortTypeEnum.AlphabeticValue
						|| sortRule.SortType == SortTypeEnum.NumericValue
						|| sortRule.SortType == SortTypeEnum.Relation
					)
					{
						// On equal keys, these types still run their switch case in
						// CompareResults, where presence, values, memberships or relations are
						// compared.
						sortRule.CompareVigorouslyOnTie = true;
					}
					else
					{
						sortRule.CompareVigorouslyOnTie = false;
					}

					// There are only two key fields, so scoring stops after the second scored rule
					// and later rules compare directly. Example: for rules TagClass, Rating,
					// Library and PartemePOS, TagClass takes slot 1, Rating is skipped as
					// unscored, Library takes slot 2, and PartemePOS gets none.
					if (index == 3)
					{
						return;
					}
				}
			}
		}
	}

	/// <summary>
	/// Picks the entity whose tags a tag-based rule inspects. Symbol focus falls back to the
	/// sense's tags when there is no symbol. Generic takes the first present of sense, symbol, the
	/// lexeme's parent parteme (or the lexeme itself when there is no parent), audio and video. A
	/// missing entity gives null, which the tag helpers treat as no tag.
	/// </summary>
	private Tag[] GetTags(SearchResult result, TagFocusEnum tagFocus)
	{
		if (tagFocus == TagFocusEnum.Sense)
		{
			return result.Sense?.Tags;
		}
		if (tagFocus == TagFocusEnum.Symbol)
		{
			if (result.Symbol == null)
			{
				return result.Sense?.Tags;
			}
			return result.Symbol.Tags;
		}
		if (tagFocus == TagFocusEnum.Generic)
		{
			if (result.Sense != null)
			{
				return result.Sense.Tags;
			}
			if (result.Symbol != null)
			{
				return result.Symbol.Tags;
			}
			if (result.Lexeme != null)
			{
				if (result.Lexeme.ParentParteme != null)
				{
					return result.Lexeme.ParentParteme.Tags;
				}
				return result.Lexeme.Tags;
			}
			if (result.Audio != null)
			{
				return result.Audio.Tags;
			}
			if (result.Video != null)
			{
				return result.Video.Tags;
			}
			return null;
		}

		if (tagFocus == TagFocusEnum.Parteme)
		{
			if (result.Lexeme == null || result.Lexeme.ParentParteme == null)
			{
				return null;
			}
			return result.Lexeme.ParentParteme.Tags;
		}

		if (tagFocus == TagFocusEnum.Lexeme)
		{
			if (result.Lexeme == null)
			{
				return null;
			}
			return result.Lexeme.Tags;
		}

		if (tagFocus == TagFocusEnum.Audio)
		{
			if (result.Audio == null)
			{
				return null;
			}
			return result.Audio.Tags;
		}

		if (tagFocus == TagFocusEnum.Video)
		{
			if (result.Video == null)
			{
				return null;
			}
			return result.Video.Tags;
		}

		return null;
	}

	/// <summary>
	/// Reports the first rule's type, or SymbolID for an empty list, matching the symbol-ID order
	/// that CompareResults falls back to.
	/// </summary>
	public SortTypeEnum GetPrimarySortType()
	{
		if (SortRuleList.Count == 0)
		{
			return SortTypeEnum.SymbolID;
		}
		return SortRuleList[0].SortType;
	}

	/// <summary>
	/// Flips IsReversed on every rule; calling it twice restores the original flags.
	/// </summary>
	public void ReverseSort()
	{
		foreach (SortRule sortRule in SortRuleList)
		{
			sortRule.IsReversed = !sortRule.IsReversed;
		}
	}

	/// <summary>
	/// Moves the first rule whose type matches and whose TagCore is the same reference to the front
	/// of the list, making it the primary criterion; a null primaryTagCore matches rules whose
	/// TagCore is null. Later matching rules stay where they are, and nothing changes when no rule
	/// matches. ScoreResults assigns slots in list order, so a move made after scoring does not
	/// change which rules are scored until ScoreResults runs again.
	/// </summary>
	public void PrioritizeSortRule(SortTypeEnum primarySortType, TagCore primaryTagCore)
	{
		SortRule selectedRule = null;
		foreach (SortRule sortRule in SortRuleList)
		{
			if (sortRule.SortType == primarySortType && sortRule.TagCore == primaryTagCore)
			{
				selectedRule = sortRule;
				break;
			}
		}
		if (selectedRule == null)
		{
			return;
		}

		SortRuleList.Remove(selectedRule);
		SortRuleList.Insert(0, selectedRule);
	}
}
