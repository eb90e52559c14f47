using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;

namespace Brevity
{
	public class Token
	{
		/// <summary>
		/// Internal separator between labels inside a single label tag value; GetLabels swaps it
		/// for the caller's separator and all splitting and joining uses it.
		/// </summary>
		private static readonly String rawLabelsSeparator = "@@@";

		// File version numbers
		public const Int32 CurrentFileVersion	= 15;
		public const Int32 RubiconFileVersion	= 17;
		public const Int32 LCLFileVersion		= 15;
		public const Int32 SnapFileVersion		= 15;

		// Properties
		public Int32 ID { get; set; }
		
		private String _safetyLabel;
		public String SafetyLabel
		{
			get { return _safetyLabel; }
			// Every assignment goes through interning, including the ones made by load and copy.
			set { _safetyLabel = BrevityStringInterning.Intern( value ); }
		}

		public TokenFlagsEnum Flags { get; set; }
		public Tag[] Tags { get; set; }

		// Non-persistent properties
		public LanguageModel ParentModel { get; set; }

		// Non-persistent computed properties
		public TokenTypeEnum Type
		{
			get
			{
				if( this is Symbol )
					return TokenTypeEnum.Symbol;
				if( this is Sense )
					return TokenTypeEnum.Sense;
				if( this is Parteme )
					return TokenTypeEnum.Parteme;
				if( this is Lexeme )
					return TokenTypeEnum.Lexeme;
				if( this is Audio )
					return TokenTypeEnum.Audio;
				if( this is Video )
					return TokenTypeEnum.Video;

				return TokenTypeEnum.Unknown;
			}
		}
        public String Identifier
        {
            get { return ID.ToString(); }
        }

		public String Descriptor
		{
			get { return String.Format( "{0} ({1})", ID, SafetyLabel ); }
		}

		public UInt32 ImmutableFlags
		{
			// Only the top 24 bits of Flags are persisted; the low byte holds runtime state that
			// is rebuilt after load. Example: Flags 0x00010203 saves as 0x00010200.
			get { return ( UInt32 )Flags & 0xFFFFFF00; }
		}

		public Boolean IsActive
		{
			get { return ( Flags & TokenFlagsEnum.Active ) != 0; }
			set
			{
				if( value )
					Flags |= TokenFlagsEnum.Active;
				else
					Flags &= ~TokenFlagsEnum.Active;
			}
		}

		public Boolean IsDisabled
		{
			get { return ( Flags & TokenFlagsEnum.Disabled ) != 0; }
			set
			{
				if( value )
					Flags |= TokenFlagsEnum.Disabled;
				else
					Flags &= ~TokenFlagsEnum.Disabled;
			}
		}

		public Boolean IsOutdated
		{
			get { return ( Flags & TokenFlagsEnum.Outdated ) != 0; }
			set
			{
				if( value )
					Flags |= TokenFlagsEnum.Outdated;
				else
					Flags &= ~TokenFlagsEnum.Outdated;
			}
		}

		public Boolean IsMarked
		{
			get { return ( Flags & TokenFlagsEnum.Marked ) != 0; }
			set
			{
				if( value )
					Flags |= TokenFlagsEnum.Marked;
				else
					Flags &= ~TokenFlagsEnum.Marked;
			}
		}

		public Boolean IsFlagged
		{
			get { return ( Flags & TokenFlagsEnum.Flagged ) != 0; }
			set
			{
				if( value )
					Flags |= TokenFlagsEnum.Flagged;
				else
					Flags &= ~TokenFlagsEnum.Flagged;
			}
		}

		public Boolean IsViable
		{
			get { return ( Flags & TokenFlagsEnum.Viable ) != 0; }
			set
			{
				if( value )
					Flags |= TokenFlagsEnum.Viable;
				else
					Flags &= ~TokenFlagsEnum.Viable;
			}
		}

		public Boolean IsLocked
		{
			get { return ( Flags & TokenFlagsEnum.IsLocked ) != 0; }
			set
			{
				if( value )
					Flags |= TokenFlagsEnum.IsLocked;
				else
					Flags &= ~TokenFlagsEnum.IsLocked;
			}
		}

		public Boolean HasSoloSearchCapital
		{
			get { return ( Flags & TokenFlagsEnum.HasSearchCapital ) != 0; }
			set
			{
				if( value )
					Flags |= TokenFlagsEnum.HasSearchCapital;
				else
					Flags &= ~TokenFlagsEnum.HasSearchCapital;
			}
		}

        public Boolean HasCapital
        {
            get { return (Flags & TokenFlagsEnum.HasCapital) != 0; }
            set
            {
                if (value)
                    Flags |= TokenFlagsEnum.HasCapital;
                else
                    Flags &= ~TokenFlagsEnum.HasCapital;
            }
        }

        public Boolean IsNormalized
        {
            get { return (Flags & TokenFlagsEnum.IsNormalized) != 0; }
            set
            {
                if (value)
                    Flags |= TokenFlagsEnum.IsNormalized;
                else
                    Flags &= ~TokenFlagsEnum.IsNormalized;
            }
        }

        public Boolean IsEditable
        {
            get { return (Flags & TokenFlagsEnum.IsEditable) != 0; }
            set
            {
                if (value)
                    Flags |= TokenFlagsEnum.IsEditable;
                else
                    Flags &= ~TokenFlagsEnum.IsEditable;
            }
        }

        public Boolean IsCanonical
        {
            get { return (Flags & TokenFlagsEnum.IsCanonical) != 0; }
            set
            {
                if (value)
                    Flags |= TokenFlagsEnum.IsCanonical;
                else
                    Flags &= ~TokenFlagsEnum.IsCanonical;
            }
        }

        public Boolean IsHeteronym
        {
            // Equality with the mask, not a non-zero test, so if IsHeteronym spans several bits
            // all of them must be set.
            get { return ((Flags & TokenFlagsEnum.IsHeteronym) == TokenFlagsEnum.IsHeteronym); }
        }

        public Boolean IsPlaceholder
		{
			get { return ( Flags & TokenFlagsEnum.Placeholder ) != 0; }
			set
			{
				if( value )
					Flags |= TokenFlagsEnum.Placeholder;
				else
					Flags &= ~TokenFlagsEnum.Placeholder;
			}
		}

		public Boolean IsSearchable
		{
			// Also tested by full-mask equality, unlike the other flag getters.
			get { return ( Flags & TokenFlagsEnum.Searchable ) == TokenFlagsEnum.Searchable; }
		}

		public Boolean HasTags
		{
			get
			{
				if( ( Tags == null ) || ( Tags.Length == 0 ) )
					return false;
				return true;
			}
		}

		public Int32 TagCount
		{
			get
			{
				if( Tags != null )
					return Tags.Length;
				return 0;
			}
		}

		/// <summary>
		/// The default constructor starts as Searchable; the model constructor leaves Flags at
		/// zero.
		/// </summary>
		public Token()
		{
			// Default is to be searchable
			Flags = TokenFlagsEnum.Searchable;
		}

		/// <summary>
		/// This constructor does not set Searchable, unlike the parameterless one.
		/// </summary>
		public Token( LanguageModel model )
		{
			ParentModel = model;
		}

		// Flag routines
		public Boolean GetFlag( TokenFlagsEnum tokenFlag )
		{
			return ( Flags & tokenFlag ) != 0;
		}

		public void SetFlag( TokenFlagsEnum tokenFlag, Boolean setFlag )
		{
			if( setFlag )
				Flags |= tokenFlag;
			else
				Flags &= ~tokenFlag;
		}

		/// <summary>
		/// ID and ParentModel are left as they are. Tags are cloned through CopyTagsFromToken so
		/// later edits on either token don't touch the other's tags.
		/// </summary>
		public void CopyFromToken( Token sourceToken )
		{
			// Copy everything except the ID and parent model
			SafetyLabel = sourceToken.SafetyLabel;
			Flags = sourceToken.Flags;
			CopyTagsFromToken( sourceToken );
		}

		public void CopyTagsFromToken( Token sourceToken )
		{
			if( sourceToken.TagCount == 0 )
				Tags = null;
			else
			{
				// Array.Copy fills every slot first so that tag types not matched below still keep
				// the source reference; the known types are then replaced with new instances.
				Tags = new Tag[ sourceToken.Tags.Length ];
				Array.Copy( sourceToken.Tags, Tags, sourceToken.Tags.Length );
				for( Int32 i = 0; i < sourceToken.Tags.Length; ++i )
				{
					Tag tag = sourceToken.Tags[ i ];
					if( tag is ValueTag )
						Tags[ i ] = new ValueTag( tag.TagCore, tag.Value );
					else if( tag is MembershipTag )
						Tags[ i ] = new MembershipTag( tag.TagCore, tag.Membership );
					else if( tag is RelationTag )
						Tags[ i ] = new RelationTag( tag.TagCore, tag.TagRelation );
					else if( tag is LinkTag )
						Tags[ i ] = new LinkTag( tag.TagCore, tag.LinkID, tag.TagRelation );
				}
			}
		}

		/// <summary>
		/// Needs ParentModel set, because it dereferences ParentModel.TagBoss before anything else.
		/// </summary>
		public void AddReferences( TagReferenceType tagReferenceType )
		{
			// Only run if UseReferences enabled
			if( !ParentModel.TagBoss.UseReferences )
				return;

			// Only run if this token has any tags
			if( TagCount == 0 )
				return;
			
			// Walk tags and add references
			foreach( Tag tag in Tags )
			{
				if( tag.TagCore.TagClass.UsesReferences )
					tag.TagCore.AddReference( tagReferenceType, this, tag, false );
			}
		}

		public void RemoveReferences( TagReferenceType tagReferenceType )
		{
			// Only run if UseReferences enabled
			if( !ParentModel.TagBoss.UseReferences )
				return;

			// Only run if this token has any tags
			if( TagCount == 0 )
				return;

			// Walk tags and remove references
			foreach( Tag tag in Tags )
			{
				if( tag.TagCore.TagClass.UsesReferences )
					tag.TagCore.RemoveReference( tagReferenceType, this, tag );
			}
		}

		// Tag manipulation functions
		public Boolean ReplaceLiteralTag( Tag existingTag, Tag newTag )
		{
			return TagBoss.ReplaceLiteralTag( Tags, existingTag, newTag );
		}

		public Boolean UpdateExactTag( Tag existingTag, Tag newTag )
		{
			return TagBoss.UpdateExactTag( Tags, existingTag, newTag );
		}

		/// <summary>
		/// Exclusivity is checked in order: tag class, then default parent, then the tag core
		/// itself. The first match picks the add routine, and the result replaces Tags.
		/// </summary>
		public void AddTag( Tag tag )
		{
			// Duplicate array
			Tag[] tempTags = this.Tags;

			// Add the newly created tag with the selected add function
			if( tag.TagCore.TagClass.IsExclusive )
				tempTags = TagBoss.AddClassExclusiveTag( tempTags, tag );
			else if( ( tag.TagCore.DefaultParent != null ) && ( tag.TagCore.DefaultParent.IsExclusive ) )
				tempTags = TagBoss.AddParentExclusiveTag( tempTags, tag );
			else if( tag.TagCore.IsExclusive )
				tempTags = TagBoss.AddSelfExclusiveTag( tempTags, tag );
			else
				tempTags = TagBoss.AddTag( tempTags, tag );

			// Save back the tags
			Tags = tempTags;
		}

		public void AddTagBlindly( Tag tag )
		{
			Tags = TagBoss.AddTag( Tags, tag );
		}

		/// <summary>
		/// Appends with no exclusivity or duplicate checks. When Tags is null the new array comes
		/// straight from the list.
		/// </summary>
		public void AddTagsBlindly( List<Tag> tagList )
		{
			if( Tags == null )
			{
				Tags = tagList.ToArray();
				return;
			}

			List<Tag> tagListWorking = new List<Tag>( Tags );
			tagListWorking.AddRange( tagList );
			Tags = tagListWorking.ToArray();
		}

		public void RemoveExactTag( Tag tag )
		{
			Tags = TagBoss.RemoveExactTag( Tags, tag );
		}

		public void RemoveLiteralTag( Tag tag )
		{
			Tags = TagBoss.RemoveLiteralTag( Tags, tag );
		}

		public void RemoveTagCore( Tag tag )
		{
			Tags = TagBoss.RemoveTagCore( Tags, tag.TagCore );
		}

		public void RemoveTagCoreFamily( Tag tag )
		{
			Tags = TagBoss.RemoveTagCoreFamily( Tags, tag.TagCore );
		}

		public void RemoveTagClass( TagClass tagClass )
		{
			Tags = TagBoss.RemoveTagClass( Tags, tagClass );
		}

		public Boolean HasExactTag( Tag tag )
		{
			return ( GetTagFromExactTag( tag ) != null );
		}

		public Tag GetTagFromExactTag( Tag tag )
		{
			return TagBoss.GetExactTagFromTag( Tags, tag );
		}

		public Tag GetTagFromTagCore( String compositeName )
		{
			return GetTagFromTagCore( ParentModel.TagBoss.GetTagCore( compositeName ) );
		}

		public Tag GetTagFromTagCore( TagCore tagCore )
		{
			return TagBoss.GetTagFromTagCore( Tags, tagCore );
		}

		public Tag GetTagFromTagClass( String compositeName )
		{
			return GetTagFromTagClass( ParentModel.TagBoss.GetTagClass( compositeName ) );
		}

		public Tag GetTagFromTagClass( TagClass tagClass )
		{
			return TagBoss.GetTagFromTagClass( Tags, tagClass );
		}

		public List<Tag> GetTagListFromTagCore( String compositeName )
		{
			return GetTagListFromTagCore( ParentModel.TagBoss.GetTagCore( compositeName ) );
		}

		public List<Tag> GetTagListFromTagCore( TagCore tagCore )
		{
			return TagBoss.GetTagListFromTagCore( Tags, tagCore );
		}

		public List<Tag> GetTagListFromTagCoreAncestor( String compositeName )
		{
			return GetTagListFromTagCoreAncestor( ParentModel.TagBoss.GetTagCore( compositeName ) );
		}

		public List<Tag> GetTagListFromTagCoreAncestor( TagCore tagCore )
		{
			return TagBoss.GetTagListFromTagCoreAncestor( Tags, tagCore );
		}

		public List<Tag> GetTagListFromTagClass( String compositeName )
		{
			return GetTagListFromTagClass( ParentModel.TagBoss.GetTagClass( compositeName ) );
		}

		public List<Tag> GetTagListFromTagClass( TagClass tagClass )
		{
			return TagBoss.GetTagListFromTagClass( Tags, tagClass );
		}

		public List<Tag> GetTagListFromTagType( TagTypeEnum tagType )
		{
			return TagBoss.GetTagListFromTagType( Tags, tagType );
		}

		public List<Tag> GetTagListFromExactTag( Tag tag )
		{
			return TagBoss.GetExactTagListFromTag( Tags, tag );
		}

		public Boolean HasTagCore( String compositeName )
		{
			return HasTagCore( ParentModel.TagBoss.GetTagCore( compositeName ) );
		}

		public Boolean HasTagCore( TagCore tagCore )
		{
			return ( TagBoss.GetTagFromTagCore( Tags, tagCore ) != null );
		}

		public Boolean HasTagCoreFamily( String compositeName )
		{
			return HasTagCoreFamily( ParentModel.TagBoss.GetTagCore( compositeName ) );
		}

		public Boolean HasTagCoreFamily( TagCore tagCore )
		{
			return ( TagBoss.GetTagFromTagCoreFamily( Tags, tagCore ) != null );
		}

		public Boolean HasTagCore( List<TagCore> tagCoreList )
		{
			foreach( TagCore tagCore in tagCoreList )
			{
				if( TagBoss.GetTagFromTagCore( Tags, tagCore ) != null )
					return true;
			}

			return false;
		}

		public Boolean HasTagCoreFamily( List<TagCore> tagCoreList )
		{
			foreach( TagCore tagCore in tagCoreList )
			{
				if( TagBoss.GetTagFromTagCoreFamily( Tags, tagCore ) != null )
					return true;
			}

			return false;
		}

		public Boolean HasTagClass( String compositeName )
		{
			return HasTagClass( ParentModel.TagBoss.GetTagClass( compositeName ) );
		}

		public Boolean HasTagClass( TagClass tagClass )
		{
			return ( TagBoss.GetTagFromTagClass( Tags, tagClass ) != null );
		}

		// Link routines
		public LinkTag AddLinkTag( Token targetToken, TagRelationEnum tagRelation, Boolean ensureReciprocity )
		{
			// Create a link tag
			TagCore linkTagCore = ParentModel.TagBoss.GetTagCore( "Link" );
			// Only the forward tag is returned. When reciprocity is requested the target gets a
			// tag back to this ID with the reciprocal relation.
			LinkTag linkTag = new LinkTag( linkTagCore, targetToken.ID, tagRelation );

			// Add the tag to this token
			AddTag( linkTag );

			// See if we want to ensure reciprocity
			if( ensureReciprocity )
			{
				// Create a link tag
				LinkTag reciprocalLinkTag = new LinkTag( linkTagCore, ID, RelationTag.GetReciprocalTagRelation( tagRelation ) );

				// Add the tag to the target token
				targetToken.AddTag( reciprocalLinkTag );
			}

			// Return the temporary tag found
			return linkTag;
		}

		public void RemoveExactReciprocalTag( Tag tag, Token targetToken )
		{
			// Normalize the reciprocal tag
			Tag reciprocalTag = LinkTag.CreateReciprocalTag( tag, targetToken );

			// Remove it (and no matter if it wasn't there to begin with)
			RemoveExactTag( reciprocalTag );
		}

		/// <summary>
		/// Returns the tag that ends up on the token, either the new reciprocal or the one already
		/// present, so the caller always gets a live reference.
		/// </summary>
		public Tag AddReciprocalTag( Tag originalTag, Token targetToken )
		{
			// Create reciprocalTag from tag
			LinkTag reciprocalTag = LinkTag.CreateReciprocalTag( originalTag, targetToken );

			// Find if the reciprocal tag exists
			Tag existingReciprocalTag = GetTagFromExactTag( reciprocalTag );

			// If no reciprocal tag exists (as we'd expect) add this tag
			// Otherwise there's nothing to update
			if( existingReciprocalTag == null )
			{
				AddTag( reciprocalTag );
				return reciprocalTag;
			}
			else
			{
				// Do nothing
				return existingReciprocalTag;
			}
		}

		/// <summary>
		/// The relation is checked from both sides with the same relation value, so a link stored
		/// on either token counts.
		/// </summary>
		public static Boolean AreTokensRelated( Token token1, Token token2, TagRelationEnum tagRelation, TagBoss tagBoss )
		{
			// Create a link tag
			TagCore linkTagCore = tagBoss.LinkTagCore;
			LinkTag linkTag = new LinkTag( linkTagCore, token2.ID, tagRelation );

			// See if tag exists
			if( token1.GetTagFromExactTag( linkTag ) != null )
				return true;

			// Swap tokens and see if the relation holds still
			linkTag = new LinkTag( linkTagCore, token1.ID, tagRelation );

			// See if tag exists
			if( token2.GetTagFromExactTag( linkTag ) != null )
				return true;

			return false;
		}

		public List<Tag> GetSimpleLinkedTagList()
		{
			List<Tag> tagList = new List<Tag>();

			List<Tag> linkedTagList = GetTagListFromTagClass( ParentModel.TagBoss.LinkTagCore.TagClass );
			if(( linkedTagList == null ) || ( linkedTagList.Count == 0 ))
				return tagList;

			foreach( Tag tag in linkedTagList )
			{
				// Cross-token links are left out, so only same-kind links remain.
				if( !RelationTag.IsCrossTokenLink( tag.TagRelation ) )
					tagList.Add( tag );
			}

			return tagList;
		}

		public List<Token> GetSimpleLinkedTokenList()
		{
			List<Tag> linkedTagList = GetSimpleLinkedTagList();
			List<Token> tokenList = new List<Token>();

			if( linkedTagList.Count == 0 )
				return tokenList;

			foreach( Tag tag in linkedTagList )
			{
				Token linkedToken = GetLinkedTokenFromLinkTag( tag );
				if(( linkedToken != null ) && ( !tokenList.Contains( linkedToken ) ))
					tokenList.Add( linkedToken );
			}

			return tokenList;
		}

		public List<Token> GetLinkedTokenList( TagRelationEnum tagRelation )
		{
			// Make a Link tag to represent the relation we're looking for
			LinkTag tokenLink = new LinkTag( ParentModel.TagBoss.LinkTagCore, -1, tagRelation );

			List<Token> tokenList = new List<Token>();
			List<Tag> tagList = GetTagListFromExactTag( tokenLink );
			if(( tagList == null ) || ( tagList.Count == 0 ))
				return tokenList;

			foreach( Tag tag in tagList )
			{
				Token linkedToken = GetLinkedTokenFromLinkTag( tag );
				if(( linkedToken != null ) && ( !tokenList.Contains( linkedToken ) ))
					tokenList.Add( linkedToken );
			}

			return tokenList;
		}

		public Token GetLinkedToken( TagRelationEnum tagRelation )
		{
			// Make a Link tag to represent the relation we're looking for
			LinkTag tokenLink = new LinkTag( ParentModel.TagBoss.LinkTagCore, -1, tagRelation );

			Tag tag = GetTagFromExactTag( tokenLink );
			if( tag == null )
				return null;

			return GetLinkedTokenFromLinkTag( tag );
		}

		/// <summary>
		/// The token type decides the lookup. Media relations on senses and partemes go to audio or
		/// video, and partemes from media are searched in the active language only. Returns null
		/// for an unknown type.
		/// </summary>
		public Token GetLinkedTokenFromLinkTag( Tag tag )
		{
			// Determine our type, and define relations we shouldn't see (since we're the parent token)
			if( this is Symbol )
				return ParentModel.GetSymbol( tag.LinkID );
			else if( this is Sense )
			{
				if( tag.TagRelation == TagRelationEnum.HasAudio )
					return ParentModel.GetAudio( tag.LinkID );
				if( tag.TagRelation == TagRelationEnum.HasVideo )
					return ParentModel.GetVideo( tag.LinkID );
				return ParentModel.GetSense( tag.LinkID );
			}
			else if( this is Parteme )
			{
				if( tag.TagRelation == TagRelationEnum.HasPartemeAudio )
					return ParentModel.GetAudio( tag.LinkID );
				if( tag.TagRelation == TagRelationEnum.HasPartemeVideo )
					return ParentModel.GetVideo( tag.LinkID );
				return ParentModel.GetParteme( ( Parteme )this, tag.LinkID );
			}
			else if( this is Lexeme )
			{
				// No audio or video allowed
				return ParentModel.GetLexeme( ( Lexeme )this, tag.LinkID );
			}
			else if( this is Audio )
			{
				// Test for, and catch AudioOf
				if( tag.TagRelation == TagRelationEnum.AudioOf )
					return ParentModel.GetSense( tag.LinkID );

				// Test for, and catch AudioOfParteme
				// We know to only look in the active language
				if( tag.TagRelation == TagRelationEnum.AudioOfParteme )
					return ParentModel.GetPartemeFromActiveLanguage( tag.LinkID );

				return ParentModel.GetAudio( tag.LinkID );
			}
			else if( this is Video )
			{
				// Test for, and catch VideoOf
				if( tag.TagRelation == TagRelationEnum.VideoOf )
					return ParentModel.GetSense( tag.LinkID );

				// Test for, and catch VideoOfParteme
				// We know to only look in the active language
				if( tag.TagRelation == TagRelationEnum.VideoOfParteme )
					return ParentModel.GetPartemeFromActiveLanguage( tag.LinkID );

				return ParentModel.GetVideo( tag.LinkID );
			}

			return null;
		}

		// Misc tag functions
		public void ImportNewTokenInfo( Token token, List<Tag> tagExclusionList, List<Tag> tagInclusionList )
		{
			Boolean addedDebugMsg = false;

			if( !token.HasTags )
				return;

			// See first if our SafetyLabel still has the old "filler", if yes, update it
			if( SafetyLabel == ID.ToString() )
				SafetyLabel = token.SafetyLabel;

			// Walk through tags
			foreach( Tag tag in token.Tags )
			{
				// See if this class is in our exclusion list
				if( tagExclusionList != null )
				{
					Boolean found = false;
					foreach( Tag tempTag in tagExclusionList )
					{
						if( tempTag.TagCore.TagClass == tag.TagCore.TagClass )
						{
							found = true;
							break;
						}
					}

					if( found )
						continue;
				}

				// See if tag is on the inclusion list
				if( tagInclusionList != null )
				{
					// The inclusion list is inverted. A tag is skipped unless its core descends
					// from some listed core.
					Boolean found = true;
					foreach( Tag tempTag in tagInclusionList )
					{
						if( tag.TagCore.IsDescendantOf( tempTag.TagCore ) )
						{
							found = false;
							break;
						}
					}

					if( found )
						continue;
				}

				// See if the newly read tag class (tag.TagCore.TagClass) exists here
				if( !HasExactTag( tag ) )
				{
					// addedDebugMsg is never set, so this branch is never taken and every tag
					// missing here is added.
					if( ( addedDebugMsg ) && ( GetTagListFromTagClass( tag.TagCore.TagClass ).Count > 0 ) )
						Console.WriteLine( "Excluding {0}: {1}", ID, tag.GetExtendedName() );
					else
						AddTag( tag );
				}
			}
		}

		public TagCore GetLabelTagCore( Language language )
		{
			// Go get correct tagCore based on senseType, and fail if can't be found
			String tagCoreName = ( this is Sense ) ? language.SenseTagCoreName : language.TokenTagCoreName;
			return ParentModel.TagBoss.GetTagCore( tagCoreName );
		}

		public String GetLabels( String separator, Language language )
		{
			// Get the label string
			String labels = GetCompositeLabel( language );

			// If the external separator doesn't match internal
			if( separator != rawLabelsSeparator )
				labels = labels.Replace( rawLabelsSeparator, separator );

			return labels;
		}

		public String GetCompositeLabel( Language language )
		{
			// Get the correct tag core
			TagCore tagCore = GetLabelTagCore( language );
			if( tagCore == null )
				return String.Empty;
			
			// Find tag
			Tag tag = TagBoss.GetTagFromTagCore( Tags, tagCore );
			if( tag == null )
				return String.Empty;

			return tag.Value;
		}

		public String[] GetSimpleLabels( Language language )
		{
			// Get the label string
			String labels = GetCompositeLabel( language );
			if( String.IsNullOrEmpty( labels ) )
				return new String[ 0 ];
			
			// Return tokens
			return labels.Split( rawLabelsSeparator, 100, StringSplitOptions.RemoveEmptyEntries );
		}

		/// <summary>
		/// Null or empty labels remove the label tag instead of storing an empty value. An existing
		/// tag is updated in place.
		/// </summary>
		public void SetLabels( String labels, Language language )
		{
			// Get the correct tag core
			TagCore tagCore = GetLabelTagCore( language );
			if( tagCore == null )
				return;

			// If setting to none, remove the label tag altogether
			if( String.IsNullOrEmpty( labels ) )
			{
				RemoveTagCore( tagCore );
				return;
			}

			// Find tag
			Tag tag = TagBoss.GetTagFromTagCore( Tags, tagCore );
			if( tag == null )
			{
				tag = new ValueTag( tagCore, labels );
				AddTag( tag );
			}
			else
				tag.Value = labels;
		}

		public void SetLabelsFromList( List<String> labelList, Language language )
		{
			if( ( labelList == null ) || ( labelList.Count == 0 ) )
			{
				SetLabels( null, language );
				return;
			}

			// Convert list to internal format
			String labels = String.Join( rawLabelsSeparator, labelList.ToArray() );

			// Set the internal format
			SetLabels( labels, language );
		}

		public void AddLabels( String addedLabels, Language language )
		{
			// Default is to add labels at end
			AddLabels( addedLabels, language, false );
		}

		public void AddLabels( String addedLabels, Language language, Boolean insertAtBeginning )
		{
			// See if this is a no-op
			if( String.IsNullOrEmpty( addedLabels ) )
				return;

			// Get merged list
			String labels = GetMergedLabels( addedLabels, language, insertAtBeginning );

			// Set the labels to the new list
			SetLabels( labels, language );
		}

		public String GetMergedLabels( String addedLabels, Language language, Boolean insertAtBeginning )
		{
			// Get the label string
			String existingLabels = GetLabels( rawLabelsSeparator, language );

			// See if this is a no-op
			if( String.IsNullOrEmpty( addedLabels ) )
				return existingLabels;

			// Set the merge point
			Int32 mergeIndex = 0;

			// Split labels based on our private format
			String[] oldLabels = existingLabels.Split( rawLabelsSeparator, StringSplitOptions.RemoveEmptyEntries );
			String[] newLabels = addedLabels.Split( rawLabelsSeparator, StringSplitOptions.RemoveEmptyEntries );

			// Create a list from the recently split array above, so we can manipulate it
			List<String> oldLabelList = new List<String>( oldLabels );

			// Walk the new list, comparing to the old list, and merge as needed
			foreach( String label in newLabels )
			{
				// Assume we need to merge
				Boolean merge = true;

				// Walk old list, compare each to new label
				foreach( String oldLabel in oldLabelList )
				{
					// When there is a match, abort to not get double-labels
					if( String.CompareOrdinal( oldLabel, label ) == 0 )
					{
						merge = false;
						break;
					}
				}

				// Go see if we indeed need to merge
				if( merge )
				{
					if( insertAtBeginning )
					{
						// Insert at beginning (in-order) of old labels
						oldLabelList.Insert( mergeIndex++, label );
					}
					else
					{
						// Add at end of old labels
						oldLabelList.Add( label );
					}
				}
			}

			// Convert merged list back to string
			return String.Join( rawLabelsSeparator, oldLabelList.ToArray() );
		}

		// Storage functions
		public void SaveCommonToXML( XmlWriter xw, SerializationContext context )
		{
			// Save ID
			if( context.UseVerboseNames )
			{
				xw.WriteAttributeString( "ID", ID.ToString() );

				// Save out the label
				if( SafetyLabel != null )
					xw.WriteAttributeString( "Label", SafetyLabel );

				// Save out the immutable flags
				UInt32 immutableFlags = ImmutableFlags;
				if( immutableFlags != 0 )
					xw.WriteAttributeString( "Flags", immutableFlags.ToString() );
			}
			else
			{
				// The short form writes the same data as the verbose form under one-letter
				// attribute names; LoadCommonFromXML accepts either.
				xw.WriteAttributeString( "ID", ID.ToString() );

				// Save out the label
				if( SafetyLabel != null )
					xw.WriteAttributeString( "L", SafetyLabel );

				// Save out the immutable flags
				UInt32 immutableFlags = ImmutableFlags;
				if( immutableFlags != 0 )
					xw.WriteAttributeString( "F", immutableFlags.ToString() );
			}
		}

		public Boolean LoadCommonFromXML( XmlTextReader xr )
		{
			// Called once per attribute; returns false for names it does not own so a subclass can
			// handle the rest. Verbose and short attribute names are both accepted.
			switch( xr.Name )
			{
				case "ID":
					// Load ID
					ID = Convert.ToInt32( xr.Value );
					break;

				case "Label":
				case "L":
					// Load label
					SafetyLabel = xr.Value;
					break;

				case "Flags":
				case "F":
					// Load the immutable flags
					Flags |= ( TokenFlagsEnum )Convert.ToUInt32( xr.Value );
					break;

				default:
					return false;
			}

			return true;
		}

		public void SaveCommonToBinary( BinaryWriter bw, Int32 version, SerializationContext context )
		{
			// Save ID
			bw.Write( ID );
			// BinaryWriter cannot write a null string, so a missing label is written as empty and
			// turned back into null on load.
			bw.Write( ( SafetyLabel != null ) ? SafetyLabel : String.Empty );
			// Written as UInt32, so the load side must read exactly four bytes after the label
			// string.
			bw.Write( ImmutableFlags );
		}

		public void LoadCommonFromBinary( BinaryReader br, Int32 version, SerializationContext context )
		{
			// Load ID, etc
			ID = br.ReadInt32();
			
			// Enforce null String on missing labels
			SafetyLabel = br.ReadString();
			// An empty label read from binary means the label was null when saved; restoring null
			// keeps XML and binary loads consistent.
			if( SafetyLabel.Length == 0 )
				SafetyLabel = null;

			// Load the immutable flags
			Flags |= ( TokenFlagsEnum )br.ReadUInt32();
		}

		/// <summary>
		/// Skips the rest of the current element, recursing into child elements so that each nested
		/// end tag is consumed by its own call and the return only happens at this element's end.
		/// </summary>
		public void DiscardFromXML( XmlTextReader xr )
		{
			// An empty element has no end tag of its own to read up to.
			if( xr.IsEmptyElement )
				return;

			// Load the XML
			while( xr.Read() )
			{
				switch( xr.NodeType )
				{
					case XmlNodeType.Element:
						DiscardFromXML( xr );
						break;

					case XmlNodeType.EndElement:
						return;
				}
			}
		}

		// Handy functions
		public static List<Tag> GetAmalgamatedTagList( Token[] tokens, TagClass tagClass )
		{
			List<Tag> tagList = new List<Tag>();
			if(( tokens == null ) || ( tokens.Length == 0 ))
				return tagList;

			// Walk tokens in selection
			foreach( Token token in tokens )
			{
				// Get the tag list for the token we're processing
				List<Tag> tokenTagList = token.GetTagListFromTagClass( tagClass );

				// Walk this tag list, and insert tags if needed
				foreach( Tag tag in tokenTagList )
				{
					Boolean found = false;
					foreach( Tag hasTag in tagList )
					{
						// Duplicates are judged by TagCore identity, so the first token's tag for
						// a core wins.
						if( tag.TagCore == hasTag.TagCore )
						{
							found = true;
							break;
						}
					}

					if( !found )
						tagList.Add( tag );
				}
			}

			return tagList;
		}

		/// <summary>
		/// The relation is derived from the two token types. The reciprocal call passes false, so
		/// recursion stops after one level.
		/// </summary>
		public LinkTag AddTokenLink( Token targetToken, Boolean ensureReciprocity )
		{
			// Ensure we actually got a token
			if( targetToken == null )
				return null;

			// Get up with context
			Token sourceToken = this;

			// Get correct tag relation
			TagRelationEnum tagRelation = RelationTag.GetAppropriateTagRelation( sourceToken, targetToken );

			// Create a link tag
			LinkTag linkTag = new LinkTag( ParentModel.TagBoss.LinkTagCore, targetToken.ID, tagRelation );

			// Add the tag to this token
			AddTag( linkTag );

			// See if we want to ensure reciprocity
			if( ensureReciprocity )
			{
				// Add reverse to other Token
				// As long as we fiddle the token pointers and don't pass in ensureReciprocity again,
				// we'll avoid an infinite loop
				targetToken.AddTokenLink( sourceToken, false );
			}

			// Return the temporary tag found
			return linkTag;
		}

		// Normalized
		public virtual void Normalize()
		{
			Tags = TagBoss.NormalizeTags( Tags );
		}

		public virtual Boolean HasAllAmalgamatedSenseLabels( Language language )
		{
			TagRelationEnum tagRelation = RelationTag.GetAppropriateTagRelation( Type, TokenTypeEnum.Sense );
			List<Token> senseList = GetLinkedTokenList( tagRelation );

			if( senseList.Count == 0 )
				return false;

			// Every linked token is cast to Sense; a non-sense link under this relation would
			// throw.
			foreach( Sense sense in senseList )
			{
				if( sense.GetAmalgamatedLabelList( null, language ).Count == 0 )
					return false;
			}

			return true;
		}

		public virtual Boolean HasSomeAmalgamatedSenseLabels( Language language )
		{
			TagRelationEnum tagRelation = RelationTag.GetAppropriateTagRelation( Type, TokenTypeEnum.Sense );
			List<Token> senseList = GetLinkedTokenList( tagRelation );

			if( senseList.Count == 0 )
				return false;

			foreach( Sense sense in senseList )
			{
				if( sense.GetAmalgamatedLabelList( null, language ).Count > 0 )
					return true;
			}

			return false;
		}

		// Amalgamated
		public virtual List<String> GetAmalgamatedLabelList( Language language )
		{
			return GetAmalgamatedLabelList( SenseLabelSortEnum.UseSenseOrder, language );
		}

		public virtual List<String> GetAmalgamatedLabelList( SenseLabelSortEnum senseLabelSortType, Language language )
		{
			List<String> amasList = new List<String>();
			TagRelationEnum tagRelation = RelationTag.GetAppropriateTagRelation( Type, TokenTypeEnum.Sense );

			foreach( Token token in GetLinkedTokenList( tagRelation ) )
			{
				String[] labels = ( ( Sense )token ).GetSimpleLabels( language );
				foreach( String label in labels )
				{
					if( !amasList.Contains( label ) )
						amasList.Add( label );
				}
			}

			// Sort list using a simple string compare...
			// This is where we might using a linguistic collation
			if( senseLabelSortType == SenseLabelSortEnum.UseAlphabetic )
				amasList.Sort( delegate ( String s1, String s2 ) { return String.CompareOrdinal( s1, s2 ); } );

			return amasList;
		}

		// Normalization comparison
		public static Int32 CompareTagsForNormalization( Tag tag1, Tag tag2 )
		{
			// They may be the same tag, thus the same...fast out if this is the case
			if( tag1 == tag2 )
				return 0;

			// Top level is TagCore index from smallest to largest
			if( tag1.TagCore.Index < tag2.TagCore.Index )
				return -1;
			if( tag1.TagCore.Index > tag2.TagCore.Index )
				return 1;

			// Second level is relation
			if( tag1.TagRelation < tag2.TagRelation )
				return -1;
			if( tag1.TagRelation > tag2.TagRelation )
				return 1;
			
			// Third compare Value, if any
			if( ( !String.IsNullOrEmpty( tag1.Value ) ) && ( !String.IsNullOrEmpty( tag2.Value ) ) )
				return String.Compare( tag1.Value, tag2.Value );

			if( tag1.LinkID < tag2.LinkID )
				return -1;
			if( tag1.LinkID > tag2.LinkID )
				return 1;

			// Fourth, we don't have a clue, and won't until we get a good hash code system, so just rely on the class name/format
			// We use GetExtendedName() instead of ToString() so each of these types can vend their own string
			return String.Compare( tag1.GetExtendedName(), tag2.GetExtendedName() );
		}
	}
}
