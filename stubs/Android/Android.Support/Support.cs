// Stand-in for the Android Support libraries v4 and v7 (Xamarin.Android.Support.*): the AppCompat
// activity with its action bar, the AppCompat check box and radio button, and ContextCompat.
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Widget;
using Device;

namespace Android.Support.V7.App
{
    public class ActionBar : Java.Lang.Object
    {
        public bool IsShowing { get; private set; } = true;
        public bool DisplayHomeAsUpEnabled { get; private set; }
        public void Hide() => IsShowing = false;
        public void SetDefaultDisplayHomeAsUpEnabled(bool enabled) => DisplayHomeAsUpEnabled = enabled;
    }

    public class AppCompatActivity : Activity
    {
        public ActionBar SupportActionBar { get; } = new ActionBar();
    }
}

namespace Android.Support.V7.Widget
{
    public class AppCompatCheckBox : CheckBox
    {
        public AppCompatCheckBox(Context context) : base(context) { }
        public ColorStateList SupportButtonTintList { get; set; }
    }

    public class AppCompatRadioButton : RadioButton
    {
        public AppCompatRadioButton(Context context) : base(context) { }
    }
}

namespace Android.Support.V4.Content
{
    public class ContextCompat : Java.Lang.Object
    {
        public static int GetColor(Context context, int id) => Phone.Res.Color(id);
    }
}
