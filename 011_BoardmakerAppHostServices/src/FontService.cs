using PelteMex.Rubicon.Fonts;
using PelteMex.Rubicon.Rubicon;

namespace Boardmaker.AppHostServices
{
    /// <summary>
    /// Thin Rubicon wrapper around <see cref="IFontProvider"/> so JS can enumerate
    /// the addressable fonts on this host without caring which platform bridge
    /// is registered.
    /// </summary>
    [RubiconObjectProxyable]
    public class FontService
    {
        /// <summary>
        /// Whichever platform font bridge is registered is supplied here.
        /// </summary>
        private readonly IFontProvider _provider;

        public FontService(IFontProvider provider)
        {
            _provider = provider;
        }

        /// <summary>
        /// Returns every font the host can address.
        /// </summary>
        public List<SystemFontDescriptor> LoadSystemFonts()
        {
            return _provider.LoadSystemFonts();
        }
    }
}
