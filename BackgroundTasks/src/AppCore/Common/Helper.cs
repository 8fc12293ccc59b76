namespace AppCore.Common
{
    public static class Helper
    {
        /// <summary>
        /// The app's version, read from this assembly's version.
        /// </summary>
        public static string AppVersionString
        {
            get
            {
                return typeof(Helper).Assembly.GetName().Version.ToString();
            }
        }
    }
}
