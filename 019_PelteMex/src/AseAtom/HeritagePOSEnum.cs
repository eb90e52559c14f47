/*
 * Parts of speech. Any comes first at value 0, so it is the default, followed by verb subtypes
 * such as transitive and intransitive.
 */
namespace PelteMex.AseAtom
{
	public enum HeritagePOSEnum 
	{
		Any, 
		Adjective, 
		Adverb, 
		Article, 
		Conjunction, 
		Contraction, 
		Interjection, 
		Noun, 
		PluralNoun, 
		ProperNoun, 
		Prefix, 
		Preposition, 
		Pronoun, 
		Suffix, 
		Verb, 
		TransitiveVerb, 
		IntransitiveVerb
	}
}
