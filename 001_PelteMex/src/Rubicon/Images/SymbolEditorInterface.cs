/*
 * Exchanges PNG data URLs with the current project's media manager: one loads an image by id, the
 * other stores a posted image and returns its link.
 */
using System;
using ProjectSys;
using PelteMex.Rubicon.Rubicon;
using PelteMex.LWData;
using PelteMex.Core;

namespace PelteMex.Rubicon.Images
{
    [RubiconObjectProxyable]
    public class SymbolEditorInterface
    {
        private readonly MpsContext _projectContext;

        public SymbolEditorInterface(MpsContext projectContext)
        {
            _projectContext = projectContext;
        }

        public string GetImage(string id)
        {
            var image = _projectContext.MediaManager.LoadImage(id);
            return image.ToDataUrl();
        }

        public string CreateImage(string dataUrl)
        {
            // Only the PNG base64 prefix is removed; any other text goes to the decoder, which
            // throws on invalid base64.
            var s = dataUrl.Replace("data:image/png;base64,", "");
            byte[] imageData= Convert.FromBase64String(s);
            return _projectContext.MediaManager.CreateEmbeddedDataLink(imageData, FileType.Png);
        }
    }
}
