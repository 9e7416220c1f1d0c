namespace PRIBEREN.ViewModels.CommandVMs
{
    public partial class CreateManufacturingDrawingVM
    {
        /// <summary>
        /// Lets the user pick the folder of the drawing templates, starting at currentFolder, and
        /// returns it; null or empty when cancelled. The window layer overrides this; without a
        /// window no folder is picked.
        /// </summary>
        protected virtual string TryGetFolder(string currentFolder)
        {
            return null;
        }
    }
}
