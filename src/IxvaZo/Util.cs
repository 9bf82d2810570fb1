using System;

namespace IxvaZo
{
    public static class Util
    {
        /// <summary>
        /// The app's Personal folder, where the database lives.
        /// </summary>
        public static string GetDBFolder()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        }
    }
}
