/*
 * Decides whether the medical device PIN gate can be passed for a short code. It uses the current
 * guide's site setting and the PIN entries saved on the user profile. Sites with no PIN configured
 * pass at once. Otherwise a stored entry for that short code must be recent.
 */
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using CombinedApp.Interfaces;

namespace CombinedApp.Services
{
    public class PinService : IPinService
    {
        private readonly INavigationService _navigationService;
        public PinService(INavigationService navigationService)
        {
            _navigationService = navigationService;

        }
        public bool CheckMedicalDevicePin(string shortCode)
        {
            if (App.UserProfile.CurrentGuide.AppSite.MedicalDevicePin != null)
            {
                // Creates the list on first use so the lookups below never meet null. This change
                // is made on the shared user profile.
                if (App.UserProfile.MedicalDevicePins == null)
                {
                    App.UserProfile.MedicalDevicePins = new List<MedicalDevicePinAndDate>();
                }
                // With no stored entry for this short code, the PIN was never entered, so the
                // check fails.
                if (App.UserProfile.MedicalDevicePins.Any(p => p.ShortCode == shortCode))
                {
                    // Only the first entry for the short code counts. It passes for 30 days, e.g.
                    // entered on the 1st at 09:00, valid until the 31st at 09:00 (UTC, as stored).
                    if (App.UserProfile.MedicalDevicePins.First(p => p.ShortCode == shortCode).DateEntered.AddDays(30) > DateTime.UtcNow)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // A null MedicalDevicePin means the site does not require a PIN.
                return true;
            }
        }
    }
}
