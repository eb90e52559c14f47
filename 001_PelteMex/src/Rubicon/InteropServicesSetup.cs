using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using PelteMex.Atom;
using PelteMex.Atom.Render;
using PelteMex.AtlasCore.NetStandard.Media;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.AtomRenderers;
using PelteMex.Rubicon.Fonts;
using PelteMex.Rubicon.Input;
using PelteMex.Rubicon.Rendering;

namespace PelteMex.Rubicon
{
  /// <summary>
  /// Contains helpers and setup pinvoke classes for the Interop Services implementation of IMainWindowHost
  /// </summary>
  public static class InteropServicesSetup
  {
    /// <summary>
    /// Initialize the core platform services that must be registered at application startup, regardless
    /// of whether the UI implementation is enabled.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1404:Add ConfigureAwait(false) to async call", Justification = "<Pending>")]
    public static void Initialize(bool initializeUi)
    {
      // Factory Registration Methods
      FontCalculatorFactory.Register<FontCalculator>();
      // Without a UI only the renderers and the video player stay unset.
      if (initializeUi)
      {
        RenderingSetup.Initialize();

        AtomRendererRegistry.RegisterApplicationRenderers();

        MediaPlayerFactory.SetCreator((appManger, atomMedia) => new VideoPlayerRendererCommander(appManger, atomMedia));
      }
      InputHelperRegistry.Register();
      ScanningHelperFactory.RegisterHelper(new ScanningHelper());

      // Resource location
      ImageFactory.RegisterResourceLoader(resourceName => typeof(InteropServicesSetup).Assembly.GetManifestResourceStream(
        "PelteMex.Rubicon.Images.Resources." + resourceName + ".png"));

      // Atom and AtomOpen static constructors are run on a worker thread to warm them up; startup
      // does not wait for this.
      Task.Run(() =>
      {
        RuntimeHelpers.RunClassConstructor(typeof(Atom.Atom).TypeHandle);
        RuntimeHelpers.RunClassConstructor(typeof(AtomOpen).TypeHandle);
      });
    }
  }
}
