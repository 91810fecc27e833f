/*
 * Calls static methods of Java helper classes in the Android app, located by BundleIdentifier plus
 * ".AnalyticsHelper" or ".AppHelper". Each call creates a new AndroidJavaClass, and exceptions are
 * caught so callers get a fallback value instead. When ClientProperty.isDebug is set, the
 * analytics and Wi-Fi calls return early. Analytics does nothing, Wi-Fi counts as enabled, the IP
 * comes from Unity's Network.player and the SSID is empty. The two kill-process calls have no
 * debug check.
 */
using System;
using UnityEngine;

namespace Wellanor.Client
{
    /// <summary>
    /// プラットフォーム依存機能を呼び出す
    /// </summary>
    public static class Native
    {
        /// <summary>
        /// Analytics
        /// </summary>
        public static void TrackPageView(string page)
        {
            if (ClientProperty.isDebug)
            {
                return;
            }

            try
            {
                var plugin = new AndroidJavaClass(ClientProperty.BundleIdentifier + ".AnalyticsHelper");
                plugin.CallStatic("trackPageView", page);
            }
            catch (Exception e)
            {
                // Only this method logs the exception; the other wrappers discard it silently.
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Wi-Fiオンかどうか確認
        /// </summary>
        public static bool IsWifiEnable()
        {
            if (ClientProperty.isDebug)
            {
                return true;
            }

            // Stays 0 if the Java call throws, so a failure reports Wi-Fi as off.
            int wifiStatus = 0;
            try
            {
                var plugin = new AndroidJavaClass(ClientProperty.BundleIdentifier + ".AppHelper");
                wifiStatus = plugin.CallStatic<int>("getWifiStatus");
            }
            catch (Exception)
            {
            }

            // Only a status of exactly 1 means enabled; 0, 2 or any other value returns false.
            return wifiStatus == 1 ? true : false;
        }

        /// <summary>
        /// Wi-Fi情報からIPアドレスを取得する
        /// </summary>
        public static string GetWifiIpAddress()
        {
            // Read before the debug check so it serves both as the debug result and as the
            // fallback kept when the Java call throws.
            string ip = Network.player.ipAddress;

            if (ClientProperty.isDebug)
            {
                return ip;
            }

            try
            {
                var plugin = new AndroidJavaClass(ClientProperty.BundleIdentifier + ".AppHelper");
                ip = plugin.CallStatic<string>("getWifiIpAddress");
            }
            catch (Exception)
            {
            }

            return ip;
        }

        /// <summary>
        /// Wi-Fi情報からSSIDを取得する
        /// </summary>
        public static string GetWifiSSID()
        {
            // The empty string is returned both in debug mode and when the Java call fails.
            string ssid = string.Empty;

            if (ClientProperty.isDebug)
            {
                return ssid;
            }

            try
            {
                var plugin = new AndroidJavaClass(ClientProperty.BundleIdentifier + ".AppHelper");
                ssid = plugin.CallStatic<string>("getWifiSSID");
            }
            catch (Exception)
            {
            }

            return ssid;
        }

        /// <summary>
        /// Prepares the kill process.
        /// </summary>
        public static void PrepareKillProcess()
        {
            // Invokes PrepareKillProcess on the AppHelper class with no debug check; any exception
            // is discarded.
            try
            {
                var plugin = new AndroidJavaClass(ClientProperty.BundleIdentifier + ".AppHelper");
                plugin.CallStatic("PrepareKillProcess");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Invokes ProcessKillCommit on the same helper class, again discarding any exception.
        /// </summary>
        public static void ProcessKillCommit()
        {
            try
            {
                var plugin = new AndroidJavaClass(ClientProperty.BundleIdentifier + ".AppHelper");
                plugin.CallStatic("ProcessKillCommit");
            }
            catch (Exception)
            {
            }
        }
    }

}
