// Stand-in for the AdMob ad plug-in (an ad service that can't be had here): no ad is served, each
// call prints what would show.
using System;

public enum AdMobBanner
{
    BANNER, SMART_BANNER
}

public enum AdMobLocation
{
    TOP_LEFT, TOP_RIGHT, BOTTOM_LEFT, BOTTOM_RIGHT, TOP, BOTTOM, CENTER
}

public static class AdMob
{
    public static void init(string androidAdUnitId, string iosAdUnitId)
    {
        Console.WriteLine("AdMob init: " + androidAdUnitId);
    }

    public static void createBanner(AdMobBanner type, AdMobLocation location)
    {
        Console.WriteLine("AdMob banner: " + type + " at " + location);
    }
}
