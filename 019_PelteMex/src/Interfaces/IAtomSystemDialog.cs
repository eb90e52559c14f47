using System;
using System.Threading.Tasks;

namespace PelteMex.Interfaces
{
	/// <summary>
	/// Allows us to abstract dialog renderers in our WPF code.
	/// </summary>
	public enum DialogReturn
	{
		/// <summary>
		/// None is 0, so an unset or default result reads as no button chosen rather than Ok.
		/// </summary>
		None = 0,
		Ok,
		Cancel,
		Abort,
		Retry,
		Ignore,
		Yes,
		No,
		/// <summary>No, but not aborting.</summary>
		Button1,
		/// <summary>No, but proceeding with different options.</summary>
		Button2,
		/// <summary>No, but proceeding with different options.</summary>
		Button3,
		/// <summary>The native dialog was closed by a means other than selecting a button. e.g. The X button. Not supported on all platforms -- only used in Rubicon.</summary>
		SystemClose,
		/// <summary>Yes to everything.</summary>
		YesToAll,
		/// <summary>No to everything.</summary>
		NoToAll,
		/// <summary>The dialog failed to do its job (e.g. a recording that could not be made).</summary>
		Error,
		OK = Ok,
	}

	/// <summary>
	/// Delegate defintion representing a dialog that we want to show to the user.
	/// </summary>
	public delegate DialogReturn ShowDialogDelegate();

	/// <summary>
	/// Interface to get a settings dialog for the product.
	/// </summary>
	public interface IAtomSystemDialog : IAtom, IDisposable
	{
		/// <summary>
		/// Asynchronous, so the caller must await to get the button the user picked.
		/// </summary>
		Task<DialogReturn> ShowDlg();

		/// <summary>
		/// A ProductType flag set; a dialog may apply to several products at once.
		/// </summary>
		ProductType AppliesToProductType { get; }
	}

}
