using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.Atom;

namespace PelteMex.Rubicon.Input
{
	/// <summary>
	/// Interface for the underlying platform keyboard automation/showing.
	/// </summary>
	public interface IOnScreenKeyboardController
	{
		/// <summary>Loads the layout and shows the keyboard view.</summary>
		void ShowKeyboard(KeyboardIntent keyboardIntent);

		/// <summary>Hides the keyboard view.</summary>
		void HideKeyboard();
	}

	/// <summary>
	/// A class that represents simulated keystrokes from a virtual keyboard.
	/// </summary>
	public interface IOnScreenKeyboardInput
	{
		/// <summary>Defines the basic grouping/keyboard type of buttons present in the keypad.</summary>
		KeyboardIntent KeyboardIntent { get; }
	}

	/// <summary>
	/// Receives the input produced by the on-screen keyboard.
	/// </summary>
	public interface IOnScreenKeyboardInputReceiver
	{
		/// <summary>Deletes a character to the left of the caret.</summary>
		void DeleteBackwards();
		/// <summary>Inserts text to the left of the caret.</summary>
		void InsertText(string text);
		/// <summary>Sends a key to the focused text view.</summary>
		void InsertKey(string key);
		/// <summary>Sends the keyboard rect to the layout view so it can animate its rect to fit.</summary>
		void SetKeyboardRect(System.Drawing.RectangleF rect, double durationMs, AnimationTimingFunction timingFunction);
	}
}
