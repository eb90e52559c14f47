/*
 * Scanning menu helper that maps scan actions to menu items, shows, zooms, highlights or partially
 * selects those items, and raises OnScanAction.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using PelteMex.Core;

namespace PelteMex.Atom
{
	public interface IScanningHelper
	{
		InputMethodScanning.ScanMenuItem GetMenuItem(InputMethodScanning.ScanAction scanAction);
		void ShowMenu(List<InputMethodScanning.ScanMenuItem> itemsToShow, int xPos, int yPos);
		void ZoomMenuItem(InputMethodScanning.ScanMenuItem item, bool zoomEnabled);
		void HighlightMenuItem(InputMethodScanning.ScanMenuItem item, bool highlightEnabled, HighlightStyle highlightStyle, Color highlightColor, bool isZoomed);
		/// <summary>
		/// Progress is given as an int percentage of selection.
		/// </summary>
		void PartiallySelectMenuItem(InputMethodScanning.ScanMenuItem item, int percentageSelected);
		event Action<InputMethodScanning.ScanAction> OnScanAction;
	}
}
