using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Mobile.Services;

/// <summary>
/// Measures text in the page, with the fonts the page draws with; used while no fonts are on disk
/// for the HarfBuzz measurer. Each call blocks until the page answers.
/// </summary>
public class TextMeasurementService : ITextMeasurementService
{
    public TextMeasurement MeasureText(TextMeasureRequest measureRequest)
    {
        return Ask<TextMeasurement>("measureText", measureRequest);
    }

    public int SplitAt(TextSplitRequest splitRequest)
    {
        return Ask<int>("splitAt", splitRequest);
    }

    public int SplitAtExact(TextSplitRequest splitRequest)
    {
        return Ask<int>("splitAtExact", splitRequest);
    }

    private static T Ask<T>(string method, object request)
    {
        return JsCallbackContext.RunAsyncCallback<T>("textMeasurementService", new { method, request }).GetAwaiter().GetResult()!;
    }
}
