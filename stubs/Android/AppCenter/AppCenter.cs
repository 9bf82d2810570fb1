// Stand-in for App Center (Microsoft.AppCenter.Analytics and .Crashes): events and errors are
// written to the device's log instead of being sent anywhere.
using System;
using System.Collections.Generic;
using Device;

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null) => Phone.WriteLog("Analytics.TrackEvent: " + name);
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null) => Phone.WriteLog("Crashes.TrackError: " + exception);
    }
}
