/*
 * Returns the product name, version and platform from MAUI's AppInfo and DeviceInfo, read fresh on
 * every property access.
 */
using Boardmaker.AppHostServices;
using Common.NetStandard;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;

namespace Boardmaker.AppHostServices
{
    public class ProductInfo : IProductInfo
    {
        public string Version => AppInfo.Current.VersionString;

        public string Name => AppInfo.Current.Name;

        public string Platform => DeviceInfo.Current.Platform.ToString();
    }
}
