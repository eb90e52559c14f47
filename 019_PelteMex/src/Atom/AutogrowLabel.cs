/*
 * Autogrow axes; Both is 3, the sum of Width (1) and Height (2).
 */
namespace PelteMex.Atom
{
	public enum AutogrowLabel
	{
		None		=	0,
		Width		=	1,
		Height		=	2,
		Both		=	3,
	}

}
