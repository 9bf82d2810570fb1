// The host's part: starts the app on the device and passes typed commands on from standard input.
using System;

public static class Program
{
    public static int Main(string[] args)
    {
        return Device.Phone.Run(typeof(nl.ixvazo.ActivitySplash).Assembly, args, Console.In, Console.Out);
    }
}
