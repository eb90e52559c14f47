namespace PelteMex.Rubicon.Files
{
    public class HiddenFileService
    {
        /// <summary>
        /// Missing files and any failure are ignored silently, so callers get no signal that hiding
        /// did not happen.
        /// </summary>
        public void HideFile(string filePath)
        {
            try
            {
                if (!File.Exists(filePath))
                {
                    return;
                }

                File.SetAttributes(filePath, File.GetAttributes(filePath) | FileAttributes.Hidden);
            }
            catch (Exception)
            {
                //nothing we can really do.  we tried, but it failed.
            }
        }
    }

}
