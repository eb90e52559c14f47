/*
 * Converts media variables. Outward, the engine value is returned unchanged. Inward, a string is
 * kept if the media manager knows it as a reference name, and a path to an existing file is turned
 * into a new embedded link. Any other input, or a missing media manager, gives an AseSingleVar
 * holding an empty string.
 */
using System.IO;
using PelteMex.AseCore.Ast;
using PelteMex.Core;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Activities.Variables
{
    public class MediaVariableAccessor : BaseVariableAccessor
    {
        public MediaVariableAccessor(IRendererValueConverter converter)
            : base(converter)
        {
        }

        public override object ToProjectVariableValue(AseVariable var, Constraint constraint, ProjectSys.MpsContext projectContext)
        {
            return var.Value;
        }

        public override AseVariable ToAseVariable(object var, ProjectSys.MpsContext projectContext)
        {
            // Non-string input, a null media manager, an unknown name and a file that does not
            // exist all leave this empty value.
            var path = "";
            var mediaManager = projectContext.MediaManager;
            var mediaLink = var as string;
            if (mediaLink != null && mediaManager != null)
            {
                // Checking for embedded link first.
                var uri = mediaManager.GetRecordByRefName(mediaLink, out _);
                // A non-null record means the string is already a reference name, so it is kept
                // exactly as given.
                if (uri != null)
                {
                    path = mediaLink;

                } else if (File.Exists(mediaLink))
                {
                    // Since we got a FilePath we need to get the reference name for the link
                    path = mediaManager.CreateEmbeddedLink(mediaLink, null, 0);
                }
            }

            return new AseSingleVar(path);
        }
    }
}
