/*
 * Converts symbol variables. Outward, the engine value's text is parsed into a SymbolReference,
 * and its identifier is paired with the cached image as a data URL. Inward, the renderer converter
 * yields a Symbol, and its Id is resolved through the download service against a new placeholder
 * embed from the cache manager. The resolved identifier becomes the engine value.
 */
using System.Threading.Tasks;
using PelteMex.AseCore.Ast;
using PelteMex.LWData;
using PelteMex.Rubicon.Rubicon;
using PelteMex.Rubicon.Infrastructure;
using PelteMex.Rubicon.Images;

namespace PelteMex.Rubicon.Activities.Variables
{
    public class SymbolVariableAccessor : BaseVariableAccessor
    {
        private readonly SymbolDownloadService _downloader;
        private readonly ProjectSys.MpsMediaCacheManager _cacheManager;

        public SymbolVariableAccessor(IRendererValueConverter converter, SymbolDownloadService downloader, ProjectSys.MpsMediaCacheManager cacheManager) 
            : base(converter)
        {
            _downloader = downloader;
            _cacheManager = cacheManager;
        }

        public override object ToProjectVariableValue(AseVariable var, Constraint constraint,
            ProjectSys.MpsContext projectContext)
        {
            // A null variable or a null value gives null.
            if (var is not null && var.Value is not null)
            {
                string id = new SymbolReference(var.Value.ToString()).Identifier;
                // The cached image travels inline as a data URL, next to the identifier.
                var dataUrl = _cacheManager.LoadImage(id).ToDataUrl();
                return new Symbol(id, dataUrl);
            }

            return null;
        }

        public override AseVariable ToAseVariable(object var, ProjectSys.MpsContext projectContext)
        {
            var symbol = _converter.ConvertTo<Symbol>(var);
            if (symbol == null)
            {
                // A null conversion gives an AseSingleVar holding a null AseVariable.
                return new AseSingleVar((AseVariable)null);
            }
            var embeddingLink = _downloader.CreatePlaceholderEmbed(_cacheManager);
            // This blocks the calling thread until resolution finishes. The predicate accepts any
            // non-null reference, and a null result gives a null id. GetResult rethrows the
            // original exception, not an AggregateException.
            string id = Task.Run(() => _downloader.ResolveReference(reference => reference != null, symbol.Id, embeddingLink)).GetAwaiter().GetResult()?.Identifier;
            return new AseSingleVar(id);
        }

        /// <summary>
        /// The shape exchanged with the project side: the symbol identifier and its image as a data
        /// URL.
        /// </summary>
        private class Symbol
        {
            public string Id { get; set; }
            public string DataUrl { get; set; }

            public Symbol() { }

            public Symbol(string id, string dataUrl)
            {
                Id = id;
                DataUrl = dataUrl;
            }
        }
    }
}
