namespace Brevity
{
/// <summary>Reusable object that holds an Tag encapsulating a relationship with a TagCore's target</summary>
public class RelationTag : Tag
{
    // PROPERTIES
    /// <summary>The way the TagCore's target relates to other tokens</summary>
    protected TagRelationEnum _tagRelation;
    /// <summary>
    /// Unlike other tags, the relation is stored per instance and can be changed after
    /// construction.
    /// </summary>
    public override TagRelationEnum            TagRelation   { get => _tagRelation; set => _tagRelation = value; }
    public override TagFlavorEnum              TagFlavor     => TagFlavorEnum.Relation;
    
    // CONSTRUCTORS
    public RelationTag(TagCore tagCore, TagRelationEnum tagRelation)
    {
        // TagCore is assigned first so that an override of the TagRelation setter can rely on the
        // core being present.
        TagCore     = tagCore;
        TagRelation = tagRelation;
    }

    // METHODS
    // These are provided so that RelationTag can be accessed generically like the others
    public override string GetExtendedName(TagCore limitTagCore, TagNameTypeEnum nameType) 
    {
        // An empty composite name means the core adds nothing to show, so only the relation is
        // printed; otherwise it is, for example, "dog (KindOf)".
        string coreName = TagCore.GetCompositeName(limitTagCore, nameType);
        
        // Only the relation -- just like a regular tag
        if (coreName.Length == 0) return $"{_tagRelation}";
        
        // This uses the property while the empty case reads the field; both give the same value
        // unless a subclass overrides TagRelation.
        return $"{coreName} ({TagRelation})";
    }
    public override Tag CreateReferenceCopy()
    {
        // The new tag shares the same TagCore instance, so changes through that core are seen by
        // both tags; only the relation is held separately.
        return new RelationTag(TagCore, TagRelation);
    }
    
    /// <summary>Determine whether given relation type is compatible with the specified relation class.</summary>
    public static bool IsRelationCompatibleWithRelationClass(TagRelationEnum tagRelation, 
                                                              TagRelationClassEnum tagRelationClass)
    {
        // None/Unfiltered accepts all relations
        if (tagRelationClass == TagRelationClassEnum.None) return true;
        
        // Only the Categorical class filters. Linguistic relations such as Synonym or PluralOf are
        // rejected here, while None and Unknown are still accepted as wildcards.
        if (tagRelationClass == TagRelationClassEnum.Categorical)
        {
            // As in the Sense list, SymbolOf is present, so a SymbolOf link passes for Sense
            // tokens and for the Categorical class.
            return tagRelation switch
            {
                // Ontological relationships
                TagRelationEnum.None or
                TagRelationEnum.Unknown or
                TagRelationEnum.KindOf or
                TagRelationEnum.SymbolOf or
                TagRelationEnum.PartOf or
                TagRelationEnum.InstanceOf or
                TagRelationEnum.MemberOf or
                TagRelationEnum.DoneBy or
                TagRelationEnum.DoneIn or
                TagRelationEnum.UsedBy or
                TagRelationEnum.UsedIn or
                TagRelationEnum.FoundIn or
                TagRelationEnum.RelatedTo or
                TagRelationEnum.AttributeOf or
                TagRelationEnum.MeasureOf or
                TagRelationEnum.Is or
                TagRelationEnum.HasKind or
                TagRelationEnum.HasSymbol or
                TagRelationEnum.HasPart or
                TagRelationEnum.HasInstance or
                TagRelationEnum.HasMember or
                TagRelationEnum.Does or
                TagRelationEnum.HasDoneIn or
                TagRelationEnum.Uses or
                TagRelationEnum.HasUsedIn or
                TagRelationEnum.HasFoundIn or
                TagRelationEnum.HasAttribute or
                TagRelationEnum.HasMeasure => true,
                
                _ => false
            };
        }
        
        // Other classes accept all relations
        return true;
    }
    
    /// <summary>Determine whether given relation type is compatible with the specified token type.</summary>
    public static bool IsRelationCompatibleWithToken(TagRelationEnum tagRelation, TokenTypeEnum tokenType)
    {
        // None/Unfiltered accepts all relations
        if (tokenType == TokenTypeEnum.None) return true;

        // For wildcards, always accept
        if (tagRelation == TagRelationEnum.None || tagRelation == TagRelationEnum.Unknown) return true;

        // Check based on source token type and relation
        switch (tokenType)
        {
        // Sense accepts most relations and TetheredTo, but not Duplicate, the variants or the
        // media relations. Those are reached only through the other token types below.
        case TokenTypeEnum.Sense:
            // Senses can have all categorical relations + tethered_to.
            switch (tagRelation)
            {
            // Ontological relationships
            case TagRelationEnum.KindOf or
            TagRelationEnum.SymbolOf or
            TagRelationEnum.PartOf or
            TagRelationEnum.InstanceOf or
            TagRelationEnum.MemberOf or
            TagRelationEnum.DoneBy or
            TagRelationEnum.DoneIn or
            TagRelationEnum.UsedBy or
            TagRelationEnum.UsedIn or
            TagRelationEnum.FoundIn or
            TagRelationEnum.RelatedTo or
            // Non-ontological relationships
            TagRelationEnum.SimilarTo or
            TagRelationEnum.SeeAlso or
            TagRelationEnum.TetheredTo or
            // Linguistic relationships
            TagRelationEnum.PluralOf or
            TagRelationEnum.SingularOf or
            TagRelationEnum.Synonym or
            TagRelationEnum.Antonym or
            TagRelationEnum.Pertainym or
            TagRelationEnum.AttributeOf or
            TagRelationEnum.MeasureOf or
            TagRelationEnum.Is or
            TagRelationEnum.HasKind or
            TagRelationEnum.HasSymbol or
            TagRelationEnum.HasPart or
            TagRelationEnum.HasInstance or
            TagRelationEnum.HasMember or
            TagRelationEnum.Does or
            TagRelationEnum.HasDoneIn or
            TagRelationEnum.Uses or
            TagRelationEnum.HasUsedIn or
            TagRelationEnum.HasFoundIn or
            TagRelationEnum.HasAttribute or
            TagRelationEnum.HasMeasure or
            TagRelationEnum.TenseOf or
            TagRelationEnum.InfinitiveOf or
            TagRelationEnum.MasculineOf or
            TagRelationEnum.HasMasculine or
            TagRelationEnum.FeminineOf or
            TagRelationEnum.HasFeminine:
                return true;
            }
            // Breaking out rather than returning lets every unmatched relation fall through to the
            // shared false at the end.
            break;
            
        case TokenTypeEnum.Symbol:
            // Symbols can have tethered_to + (has_kind or kind_of or refers_to)
            if (tagRelation == TagRelationEnum.TetheredTo ||
                (tagRelation >= TagRelationEnum.PluralOf && tagRelation <= TagRelationEnum.RefersTo)) return true;
            break;
            
        // RecordingOf is checked outside the range because it is not declared between AudioOf and
        // AudioReferent.
        case TokenTypeEnum.Audio:
            // Audio can have tethered_to + (audio_of or has_audio or recording_of or has_parteme_audio)
            // Audio clips that aren't performed such as songs (and melodies) instead of specific peformed tracks are modeled with tethered_to instead of audio_of
            // A performance on many instruments (string) could be tethered_to as all loops will be the same and only differ by tempo
            // A performance on few instruments (piano solo) could be audio_of as subtle nuances captured via digital audio need to be
            if (tagRelation == TagRelationEnum.TetheredTo ||
                (tagRelation >= TagRelationEnum.AudioOf && tagRelation <= TagRelationEnum.AudioReferent) ||
                tagRelation == TagRelationEnum.RecordingOf) return true;
            break;
            
        // RecordingOf is shared with audio and lies outside the video range, so it is tested on
        // its own.
        case TokenTypeEnum.Video:
            // Video can have tethered_to + (video_of or has_video or visualizes or 
            // recording_of or has_parteme_video)
            // Video clips that aren't performed such as solo band live video instead of specific peformed tracks are modeled with tethered_to instead of video_of
            // A performance on many instruments (string) could be tethered_to as all loopss will be the same or select like piano solo
            // A performance on few instruments (string) could be video_of as subtle nuances captured via that lens need to be
            if (tagRelation == TagRelationEnum.TetheredTo ||
                (tagRelation >= TagRelationEnum.VideoOf && tagRelation <= TagRelationEnum.VisualizesReferent) ||
                tagRelation == TagRelationEnum.RecordingOf) return true;
            break;
            
        // Only TetheredTo and Duplicate are allowed, so media links from a parteme, such as
        // HasPartemeAudio, are rejected here even though GetAppropriateTagRelation produces them
        // for that source type.
        case TokenTypeEnum.Parteme:
            // Partemes can have tethered_to + duplicate
            if (tagRelation == TagRelationEnum.TetheredTo ||
                tagRelation == TagRelationEnum.Duplicate) return true;
            break;
            
        // Same rule as partemes; GetAppropriateTagRelation likewise gives Lexeme no media
        // relation.
        case TokenTypeEnum.Lexeme:
            // Lexemes can have tethered_to + duplicate
            if (tagRelation == TagRelationEnum.TetheredTo || tagRelation == TagRelationEnum.Duplicate) 
                return true;
            break;
        }
        
        // Reached when a token type has no case of its own or its case rejected the relation, so
        // unknown token types accept only None, Unknown and wildcard checks above.
        return false;
    }
    
    /// <summary>Determine if tagRelation is considered the parent similar to what tagRelation is set to. 
    /// This is useful for missing has_*.</summary>
    public static bool IsParent(TagRelationEnum tagRelation)
    {
        // Every listed relation is either a parent or a child here, and GetReciprocalTagRelation
        // pairs each child with a parent, e.g. KindOf is a child and its reciprocal HasKind is a
        // parent.
        return tagRelation switch
        {
            // Child relationship
            TagRelationEnum.KindOf or
            TagRelationEnum.SymbolOf or
            TagRelationEnum.PartOf or
            TagRelationEnum.InstanceOf or
            TagRelationEnum.MemberOf or
            TagRelationEnum.DoneBy or
            TagRelationEnum.DoneIn or
            TagRelationEnum.UsedBy or
            TagRelationEnum.UsedIn or
            TagRelationEnum.FoundIn or
            TagRelationEnum.PluralOf or
            TagRelationEnum.AttributeOf or
            TagRelationEnum.MeasureOf or
            TagRelationEnum.TenseOf or
            TagRelationEnum.MasculineOf or
            TagRelationEnum.FeminineOf => false,
            
            // Parent relationship
            TagRelationEnum.SingularOf or
            TagRelationEnum.HasKind or
            TagRelationEnum.HasSymbol or
            TagRelationEnum.HasPart or
            TagRelationEnum.HasInstance or
            TagRelationEnum.HasMember or
            TagRelationEnum.Does or
            TagRelationEnum.HasDoneIn or
            TagRelationEnum.Uses or
            TagRelationEnum.HasUsedIn or
            TagRelationEnum.HasFoundIn or
            TagRelationEnum.HasAttribute or
            TagRelationEnum.HasMeasure or
            TagRelationEnum.InfinitiveOf or
            TagRelationEnum.HasMasculine or
            TagRelationEnum.HasFeminine => true,
            
            // Non-ontological, tethered and variant relationships
            _ => false 
        };
    }
    
    /// <summary>Determine if tagRelation is considered the child similar to what tagRelation is set to. 
    /// This is useful for missing _of.</summary>
    public static bool IsChild(TagRelationEnum tagRelation)
    {
        // Exact mirror of IsParent for listed relations, but both return false for anything
        // unlisted, so a relation can be neither parent nor child. Keep the two lists in step when
        // adding relations.
        return tagRelation switch
        {
            // Child relationship
            TagRelationEnum.KindOf or
            TagRelationEnum.SymbolOf or
            TagRelationEnum.PartOf or
            TagRelationEnum.InstanceOf or
            TagRelationEnum.MemberOf or
            TagRelationEnum.DoneBy or
            TagRelationEnum.DoneIn or
            TagRelationEnum.UsedBy or
            TagRelationEnum.UsedIn or
            TagRelationEnum.FoundIn or
            TagRelationEnum.PluralOf or
            TagRelationEnum.AttributeOf or
            TagRelationEnum.MeasureOf or
            TagRelationEnum.TenseOf or
            TagRelationEnum.MasculineOf or
            TagRelationEnum.FeminineOf => true,
            
            // Parent relationship
            TagRelationEnum.SingularOf or
            TagRelationEnum.HasKind or
            TagRelationEnum.HasSymbol or
            TagRelationEnum.HasPart or
            TagRelationEnum.HasInstance or
            TagRelationEnum.HasMember or
            TagRelationEnum.Does or
            TagRelationEnum.HasDoneIn or
            TagRelationEnum.Uses or
            TagRelationEnum.HasUsedIn or
            TagRelationEnum.HasFoundIn or
            TagRelationEnum.HasAttribute or
            TagRelationEnum.HasMeasure or
            TagRelationEnum.InfinitiveOf or
            TagRelationEnum.HasMasculine or
            TagRelationEnum.HasFeminine => false,
            
            // Non-ontological, tethered and variant relationships
            _ => false 
        };
    }
    
    /// <summary>Returns the reciprocal TagRelationEnum of the one passed in</summary>
    public static TagRelationEnum GetReciprocalTagRelation(TagRelationEnum tagRelation)
    {
        // Each mapping must be its own inverse, so reciprocating twice returns the input.
        // Symmetric relations such as Synonym, TetheredTo and the variants map to themselves, and
        // any relation not listed falls to Unknown, so a newly added enum member must be paired
        // here.
        return tagRelation switch
        {
            TagRelationEnum.None or TagRelationEnum.Unknown => tagRelation,
            
            // Non-ontological relationships
            TagRelationEnum.RelatedTo or
            TagRelationEnum.SimilarTo or
            TagRelationEnum.SeeAlso or
            TagRelationEnum.Synonym or
            TagRelationEnum.Antonym or
            TagRelationEnum.Pertainym or
            
            // Non-difference ontological relationships
            TagRelationEnum.Is => tagRelation,

            // Tethered and Variant relationships
            TagRelationEnum.TetheredTo or
            TagRelationEnum.FormVariant or
            TagRelationEnum.SkinVariant or
            TagRelationEnum.GenderVariant or
            TagRelationEnum.AgeVariant or
            TagRelationEnum.CultureVariant or
            TagRelationEnum.LanguageVariant or
            TagRelationEnum.LibraryVariant or
            
            // Duplication
            TagRelationEnum.Duplicate => tagRelation,
            
            // Parent to child ontological relationships
            TagRelationEnum.KindOf => TagRelationEnum.HasKind,
            TagRelationEnum.HasKind => TagRelationEnum.KindOf,
            TagRelationEnum.PartOf => TagRelationEnum.HasPart,
            TagRelationEnum.HasPart => TagRelationEnum.PartOf,
            TagRelationEnum.InstanceOf => TagRelationEnum.HasInstance,
            TagRelationEnum.HasInstance => TagRelationEnum.InstanceOf,
            
            // Symbol (Sense only)
            TagRelationEnum.SymbolOf => TagRelationEnum.HasSymbol,
            TagRelationEnum.HasSymbol => TagRelationEnum.SymbolOf,
            
            // Inflections
            TagRelationEnum.PluralOf => TagRelationEnum.SingularOf,
            TagRelationEnum.SingularOf => TagRelationEnum.PluralOf,
            TagRelationEnum.TenseOf => TagRelationEnum.InfinitiveOf,
            TagRelationEnum.InfinitiveOf => TagRelationEnum.TenseOf,
            TagRelationEnum.MasculineOf => TagRelationEnum.HasMasculine,
            TagRelationEnum.HasMasculine => TagRelationEnum.MasculineOf,
            TagRelationEnum.FeminineOf => TagRelationEnum.HasFeminine,
            TagRelationEnum.HasFeminine => TagRelationEnum.FeminineOf,

            // Child to parent ontological relationships
            TagRelationEnum.MemberOf => TagRelationEnum.HasMember,
            TagRelationEnum.HasMember => TagRelationEnum.MemberOf,
            TagRelationEnum.DoneBy => TagRelationEnum.Does,
            TagRelationEnum.Does => TagRelationEnum.DoneBy,
            TagRelationEnum.DoneIn => TagRelationEnum.HasDoneIn,
            TagRelationEnum.HasDoneIn => TagRelationEnum.DoneIn,
            TagRelationEnum.UsedBy => TagRelationEnum.Uses,
            TagRelationEnum.Uses => TagRelationEnum.UsedBy,
            TagRelationEnum.UsedIn => TagRelationEnum.HasUsedIn,
            TagRelationEnum.HasUsedIn => TagRelationEnum.UsedIn,
            TagRelationEnum.FoundIn => TagRelationEnum.HasFoundIn,
            TagRelationEnum.HasFoundIn => TagRelationEnum.FoundIn,
            TagRelationEnum.AttributeOf => TagRelationEnum.HasAttribute,
            TagRelationEnum.HasAttribute => TagRelationEnum.AttributeOf,
            TagRelationEnum.MeasureOf => TagRelationEnum.HasMeasure,
            TagRelationEnum.HasMeasure => TagRelationEnum.MeasureOf,
            
            // Media relationships
            TagRelationEnum.AudioOf => TagRelationEnum.HasAudio,
            TagRelationEnum.HasAudio => TagRelationEnum.AudioOf,
            TagRelationEnum.AudioOfParteme => TagRelationEnum.HasPartemeAudio,
            TagRelationEnum.HasPartemeAudio => TagRelationEnum.AudioOfParteme,
            TagRelationEnum.VideoOf => TagRelationEnum.HasVideo,
            TagRelationEnum.HasVideo => TagRelationEnum.VideoOf,
            TagRelationEnum.VideoOfParteme => TagRelationEnum.HasPartemeVideo,
            TagRelationEnum.HasPartemeVideo => TagRelationEnum.VideoOfParteme,
            
            // Default for invalid cases - return a meaningful result
            _ => TagRelationEnum.Unknown
        };
    }

    /// <summary>
    /// Determines whether a TagRelationEnum is a "primary" link that makes its
    /// target the token's searchable Name. These relations' targets (Symbol,
    /// PluralOf, TenseOf, MasculineOf, FeminineOf and their reciprocals) serve
    /// as the token's name.
    /// All other relations are "secondary".
    /// </summary>
    public static bool IsPrimaryLink(TagRelationEnum tagRelation)
    {
        // The list is closed under GetReciprocalTagRelation, e.g. PluralOf and its reciprocal
        // SingularOf are both primary, so a link and its reverse are classified alike.
        return tagRelation switch
        {
            TagRelationEnum.SymbolOf or TagRelationEnum.HasSymbol => true,
            TagRelationEnum.PluralOf or TagRelationEnum.SingularOf => true,
            TagRelationEnum.TenseOf or TagRelationEnum.InfinitiveOf => true,
            TagRelationEnum.MasculineOf or TagRelationEnum.HasMasculine => true,
            TagRelationEnum.FeminineOf or TagRelationEnum.HasFeminine => true,
            _ => false
        };
    }

    /// <summary>Determines the appropriate TagRelationEnum based on source and target token types</summary>
    /// <param name="sourceToken">The token acting as the source/parent</param>
    /// <param name="targetToken">The token being linked to</param>
    /// <returns>The appropriate reciprocal TagRelationEnum, or Unknown if no appropriate relation exists</returns>
    public static TagRelationEnum GetAppropriateTagRelation(Token sourceToken, Token targetToken)
    {
        // A null on either side yields Unknown instead of throwing, matching the result for
        // unrelated type pairs.
        if (sourceToken == null || targetToken == null)
            return TagRelationEnum.Unknown;

        // Only the token types are used, so the result is the same for any two tokens of the same
        // types.
        return GetAppropriateTagRelation(sourceToken.Type, targetToken.Type);
    }

    /// <summary>Determines the appropriate TagRelationEnum based on source and target token types</summary>
    /// <param name="sourceTokenType">The type of token acting as the source/parent</param>
    /// <param name="targetTokenType">The type of token being linked to</param>
    /// <returns>The appropriate reciprocal TagRelationEnum, or Unknown if no appropriate relation exists</returns>
    public static TagRelationEnum GetAppropriateTagRelation(TokenTypeEnum sourceTokenType, TokenTypeEnum targetTokenType)
    {
        // Handle parent token types
        if (sourceTokenType == TokenTypeEnum.Sense)
        {
            // Determine target token type and return appropriate relation
            if (targetTokenType == TokenTypeEnum.Audio)
                return TagRelationEnum.HasAudio;
            else if (targetTokenType == TokenTypeEnum.Video)
                return TagRelationEnum.HasVideo;
        }
        else if (sourceTokenType == TokenTypeEnum.Parteme)
        {
            // Parteme can have audio/video pronunciation realizations
            if (targetTokenType == TokenTypeEnum.Audio)
                return TagRelationEnum.HasPartemeAudio;
            else if (targetTokenType == TokenTypeEnum.Video)
                return TagRelationEnum.HasPartemeVideo;
        }
        else if (sourceTokenType == TokenTypeEnum.Lexeme)
        {
            // Lexemes don't have audio/video relations
        }
        // Handle child token types (linking back to parent)
        else if (sourceTokenType == TokenTypeEnum.Audio)
        {
            // These are the reciprocals of the Sense and Parteme cases above, e.g. Sense to Audio
            // gives HasAudio and Audio to Sense gives AudioOf.
            if (targetTokenType == TokenTypeEnum.Sense)
                return TagRelationEnum.AudioOf;
            else if (targetTokenType == TokenTypeEnum.Parteme)
                return TagRelationEnum.AudioOfParteme;
        }
        else if (sourceTokenType == TokenTypeEnum.Video)
        {
            // Same pairing as audio: VideoOf reverses HasVideo and VideoOfParteme reverses
            // HasPartemeVideo.
            if (targetTokenType == TokenTypeEnum.Sense)
                return TagRelationEnum.VideoOf;
            else if (targetTokenType == TokenTypeEnum.Parteme)
                return TagRelationEnum.VideoOfParteme;
        }
        
        // Default fallback
        return TagRelationEnum.Unknown;
    }
    
    /// <summary>Determines if a TagRelationEnum represents a cross-token-type relationship 
    /// that requires dual tag creation</summary>
    public static bool IsCrossTokenLink(TagRelationEnum tagRelation)
    {
        // Range test over the declared enum order: every member from HasAudio through
        // VideoOfParteme counts as cross-token, so new media relations must be declared inside
        // that span and unrelated ones outside it.
        return tagRelation >= TagRelationEnum.HasAudio && tagRelation <= TagRelationEnum.VideoOfParteme;
    }
    
    public override string ToString() {
        // Calls the parameterless overload inherited from Tag, which is expected to lead to the
        // override above.
        return GetExtendedName();
    }
}
}
