// A plain stand-in for the Chartboost ad service: there is no ad network here, so a cached
// location is simply ready, and showing it prints the ad and uses it up.
using System;
using System.Collections.Generic;

namespace Chartboost
{
    public static class CBBinding
    {
        static HashSet<string> cached;

        static HashSet<string> Cached => cached ??= new HashSet<string>();

        public static void init() => Console.WriteLine("[ads] ad service started");

        public static void cacheInterstitial(string location) => Cached.Add(location);

        public static bool hasCachedInterstitial(string location) => Cached.Contains(location);

        public static void showInterstitial(string location)
        {
            if (Cached.Remove(location))
            {
                Console.WriteLine("[ads] interstitial shown at " + location);
                CBManager.DidShowInterstitial(location);
            }
        }
    }

    public static class CBManager
    {
        public static event Action<string> didShowInterstitialEvent;

        internal static void DidShowInterstitial(string location) => didShowInterstitialEvent?.Invoke(location);
    }
}
