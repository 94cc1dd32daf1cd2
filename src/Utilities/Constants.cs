namespace Kindlian.Utilities
{
    /// <summary>
    /// Property names used for sorting and change notification, and fixed display texts.
    /// </summary>
    public static class Constants
    {
        public const string Name = "Name";

        public const string SelectedDeviceViewModel = "SelectedDeviceViewModel";

        public const string FolderOnDevice = "Folder on device";
    }
}
