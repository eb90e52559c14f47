/*
 * Settable description of an engine: manufacturer, identifier, version and dynamic-model support.
 */
namespace Briteza.Prediction
{
	public class PredictionEngineInfo
	{
		public string Manufacturer { get; set; }

		public string Uid { get; set; }

		public string Version { get; set; }

		public bool SupportsDynamicModels { get; set; }
	}
}
