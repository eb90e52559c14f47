/*
 * Loads and saves converter settings in the shared LWDataManager.Settings store under fixed key
 * names, and passes board listing on to the injected IAtlasPort. Get and Set use the same keys.
 * Set stores null strings as the same defaults that Get would return, so saving an object that was
 * just read writes back equal values.
 */
using System.Collections.Generic;
using PelteMex.LWData;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Activities
{
	[RubiconObjectProxyable]
	public class AtlasPortService
	{
		private IAtlasPort _atlasPort;
		public AtlasPortService(IAtlasPort atlasPort)
		{
			_atlasPort = atlasPort;	
		}

		/// <summary>
		/// Each key falls back to its own default when absent; for example, the warning threshold
		/// is 5, fidelity 0, symbolate fidelity 50, and center divided content is true.
		/// </summary>
		public AtlasPortSettings GetAtlasPortSettings()
		{
			//Gets the last values used.
			return new AtlasPortSettings
			{
				WarningThreshold = LWDataManager.Settings.GetInteger("ConverterWarningThreshold", 5),
				FidelityLevel = LWDataManager.Settings.GetInteger("ConverterFidelityLevel", 0),
				SymbolateFidelityLevel = LWDataManager.Settings.GetInteger("ConverterSymbolateFidelityLevel", 50),
				AutoDividePages = LWDataManager.Settings.GetBoolean("ConverterAutoDividePages", false),
				DivideTargetPageSize = LWDataManager.Settings.GetString("ConverterDivideTargetPageSize", "AutoPrinterFriendly"),
				DivideOrientation = LWDataManager.Settings.GetInteger("ConverterDivideOrientation", 0),
				KeepUndividedPage = LWDataManager.Settings.GetBoolean("ConverterKeepUndividedPage", false),
				CenterDividedContent = LWDataManager.Settings.GetBoolean("ConverterCenterDividedContent", true),
				FallbackFont = LWDataManager.Settings.GetString("ConverterFallbackFont", string.Empty),
			};
		}

		public void SetAtlasPortSettings(AtlasPortSettings settings)
		{
			//Saves the settings.
			LWDataManager.Settings.SetInteger("ConverterWarningThreshold", settings.WarningThreshold);
			LWDataManager.Settings.SetInteger("ConverterFidelityLevel", settings.FidelityLevel);
			LWDataManager.Settings.SetInteger("ConverterSymbolateFidelityLevel", settings.SymbolateFidelityLevel);
			LWDataManager.Settings.SetBoolean("ConverterAutoDividePages", settings.AutoDividePages);
			// A null page size is stored as "AutoPrinterFriendly", which matches the default used
			// when reading.
			LWDataManager.Settings.SetString("ConverterDivideTargetPageSize", settings.DivideTargetPageSize ?? "AutoPrinterFriendly");
			LWDataManager.Settings.SetInteger("ConverterDivideOrientation", settings.DivideOrientation);
			LWDataManager.Settings.SetBoolean("ConverterKeepUndividedPage", settings.KeepUndividedPage);
			LWDataManager.Settings.SetBoolean("ConverterCenterDividedContent", settings.CenterDividedContent);
			// A null fallback font is stored as an empty string, which again matches the read
			// default.
			LWDataManager.Settings.SetString("ConverterFallbackFont", settings.FallbackFont ?? string.Empty);
		}

		public List<string> ListBoards(string file)
		{
			return _atlasPort.ListBoards(file);
		}
	}
}
