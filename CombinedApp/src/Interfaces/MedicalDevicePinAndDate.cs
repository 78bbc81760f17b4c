/*
 * Plain data holder pairing a short code with a PIN code and the date it was entered; it has no
 * behavior.
 */
using Microsoft.Extensions.Logging;
using CombinedApp.Helpers;
using CombinedApp.Interfaces;
using SQLitePCL;
using System;
using static System.Net.Mime.MediaTypeNames;
using Xamarin.Forms;

namespace CombinedApp.Interfaces
{
    public class MedicalDevicePinAndDate
    {
        public string ShortCode { get; set; }
        public string PinCode { get; set; }
        public DateTime DateEntered { get; set; }
    }
}
