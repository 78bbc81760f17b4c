/*
 * Shows short toast messages, errors or warnings through the CrossToastPopUp plugin, with the
 * three methods differing only in toast style.
 */
using System;
using Plugin.Toast;
using Plugin.Toast.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CombinedApp.Helpers
{
    public static class ToastHelper
    {
        public static void SendMessage(string message)
        {
            // Toasts appear only on Android with an OS major version below 11; on every other
            // platform or version, the call returns without showing anything.
            if (Device.RuntimePlatform == "Android" && DeviceInfo.Version.Major < 11)
            {
                CrossToastPopUp.Current.ShowToastMessage(message, ToastLength.Short);
            } 
        }
        
        public static void SendError(string message)
        {
            if (Device.RuntimePlatform == "Android" && DeviceInfo.Version.Major < 11)
            {
                CrossToastPopUp.Current.ShowToastError(message, ToastLength.Short);
            }    
        }
        
        public static void SendWarning(string message)
        {
            if (Device.RuntimePlatform == "Android" && DeviceInfo.Version.Major < 11)
            {
                CrossToastPopUp.Current.ShowToastWarning(message, ToastLength.Short);
            }     
        }
    }
}
