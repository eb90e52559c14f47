using System.Collections.Generic;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;

namespace PelteMex.Rubicon.Drawing.RenderData
{
	/// <summary>
	/// Interface for <see cref="ActionScreen"></see> to generate serializable rendering data.
	/// All coordinates are screen coordinates.
	/// </summary>
	public interface IRenderDataGenerator
	{
		/// <summary>
		/// Generate a list of atom render data that accounts for 
		/// children of the given atom.
		/// </summary>
		/// <param name="atom">The atom to generate rendering data for.</param>
		/// <param name="scale">Scale factor for the children.</param>
		/// <param name="resize">Passed to atom.GetScreenRect to override the frame's size.</param>
		/// <returns>A list of <see cref="AtomRenderData"></see> which can be sent across process boundaries.</returns>
		List<AtomRenderData> GetRenderData(Atom.Atom atom, float scale, System.Drawing.Size? resize = null);
	}
}
