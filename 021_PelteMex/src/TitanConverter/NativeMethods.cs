namespace PelteMex.TitanConverter
{
  /// <summary>
  /// Win32 GDI values that the Titan bitmap headers carry (wingdi.h).
  /// </summary>
  internal static class NativeMethods
  {
    /// <summary>BITMAPINFOHEADER.biCompression: uncompressed pixels described by three colour masks.</summary>
    public const uint BI_BITFIELDS = 3;
  }
}
