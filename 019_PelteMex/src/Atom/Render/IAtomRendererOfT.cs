namespace PelteMex.Atom.Render
{
	/// <summary>
	/// A renderer for one atom type. AtomRendererFactory registers renderers by this type; it is
	/// contravariant, so a renderer of a base atom type also serves a derived one.
	/// </summary>
	public interface IAtomRenderer<in TAtom> : IAtomRenderer where TAtom : Atom
	{
	}

	/// <summary>
	/// A renderer for one content chunk type, registered by ContentChunkRendererFactory.
	/// </summary>
	public interface IContentChunkRenderer<in TChunk> : IContentChunkRenderer where TChunk : ContentChunk
	{
	}
}
