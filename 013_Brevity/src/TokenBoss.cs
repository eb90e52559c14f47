/*
 * Declares the abstract contract for a language model's token store: listing, enumerating,
 * fetching by integer ID, normalizing, saving and loading as XML or binary, importing from XML,
 * resolving placeholders and updating references. Only the parent model link and the placeholder
 * flag hold state here, and every operation is left to derived classes.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;

namespace Brevity
{
	public abstract class TokenBoss
	{
		// Properties
		public LanguageModel ParentModel { get; set; }
		public Boolean HasPlaceholders { get; set; }

		// Non-persistent computed properties
		public abstract Int32 TokenCount { get; }
		
		public abstract List<Token> GetTokenList();
		public abstract IEnumerator<Token> GetTokenEnumerator();
		public abstract void Clear();
		public abstract void Normalize();
		
		// Fetch functions
		public abstract Token GetToken( Int32 tokenID );

		// Storage functions
		public abstract void SaveToXML( String path, Int32 version, SerializationContext context );
		public abstract void SaveToXML( XmlWriter xw, Int32 version, SerializationContext context );
		
		public abstract void Load( String path, SerializationContext context );
		public abstract void LoadFromXML( String path, SerializationContext context );

		public abstract void SaveToBinary( String path, Int32 version, SerializationContext context );
		public abstract void SaveToBinary( BinaryWriter bw, Int32 version, SerializationContext context );

		/// <summary>
		/// Loads take a minimum version, while saves take the version to write.
		/// </summary>
		public abstract void LoadFromBinary( String path, Int32 minimumVersion, SerializationContext context );
		public abstract void LoadFromBinary( BinaryReader br, Int32 minimumVersion, SerializationContext context );

		/// <summary>
		/// The exclusion and inclusion lists have the same shape as the ones
		/// Token.ImportNewTokenInfo uses to filter incoming tags.
		/// </summary>
		public abstract void ImportFromXML( String path, List<Tag> tagExclusionList, List<Tag> tagInclusionList, Boolean onlyMarkedTokens, SerializationContext context );

		// Misc functions
		public abstract void ResolvePlaceholders( Boolean checkMarkedOnly, Boolean removeMissing );
		public abstract void UpdateReferences();
	}
}
