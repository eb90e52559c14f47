using PelteMex.Core;

namespace PelteMex.Rubicon.Drawing.Shapes
{
	/// <summary>
	/// Interface for parts of a path. Each path part uses Rubicon vector definition rules
	/// for defining shapes and position due to their flexibility and close in size to svg.
	/// </summary>
	public interface IPathPart
	{
		/// <summary>
		/// Our index in the enumeration of PathTypes. This can be cast to PathPathType. We
		/// use this because the path class uses this enumeration.
		/// </summary>
		PathPathType Type { get; }
		
		/// <summary>
		/// Optional bounding rectangle for the bytestream.
		/// </summary>
		/// <returns>Nullable<RectangelF> can be null if no bounds exist.</RectangelF></returns>
		System.Drawing.RectangleF? GetBounds();

		/// <summary>
		/// Transform our points by the specified matrix.
		/// </summary>
		void Transform(AtomMatrix matrix);
	}

	/// <summary>
	/// These are the types of draw operations in our path stream that we 
	/// want to support for the remote site.
	/// </summary>
	public enum PathPathType
	{
		/// <summary>
		/// Start and End bracket a stream of parts. Path nests another stream inside this one.
		/// </summary>
		Start,
		End,
		Arc,
		Ellipse,
		Line,
		/// <summary>
		/// The member name is spelled Rectange. Renaming it would break any code or serialized name
		/// that uses it.
		/// </summary>
		Rectange,
		Bezier,
		Path,                   // another path stream
		ClippingPath,
	}
}
