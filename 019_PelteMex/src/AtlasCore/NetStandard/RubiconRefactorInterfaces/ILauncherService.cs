/*
 * Contract for launching a named application with arguments, or opening a URL.
 */
namespace PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;

public interface ILauncherService
{
    void LaunchApplication(string name, string arguments);

    void LaunchUrl(string url);
}
