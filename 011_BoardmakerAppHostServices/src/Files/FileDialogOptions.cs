/*
 * Adds a switch between single and multiple selection to the query options.
 */
using PelteMex.Rubicon.Rubicon;
using System.Windows;

namespace Boardmaker.AppHostServices.Files;

public class FileDialogOptions : QueryFileServiceOptions
{
	public bool MultiSelections { get; set; }
}
