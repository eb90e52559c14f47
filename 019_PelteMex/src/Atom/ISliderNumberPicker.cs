/*
 * Slider dialog configured with a prompt, range labels and bounds, a start value, step, page size
 * and a value callback.
 */
using PelteMex.Interfaces;

namespace PelteMex.Atom;

public interface ISliderNumberPicker : IAtomSystemDialog
{
	

	void InitializeDialog(string prompt, string lowValString, string hiValString, int low, int hi, int val, int increment, int pageSize, SliderValueCallback valueFn);
	
	public int IntResult { get;}
}
