using Android.App;
using nl.ixvazo.Core;

namespace IxvaZo.Core
{
    /// <summary>
    /// The user's choices that the screens share, kept in the app's settings.
    /// </summary>
    public static class UserInfo
    {
        public static string Language
        {
            get { return AppUtils.GetInstelling(Application.Context, "language", ""); }
            set { AppUtils.SetInstelling(Application.Context, "language", value); }
        }
    }
}
