/*
 * Holds a user's name, email address and picture Uri; no behaviour.
 */
using System;

namespace CombinedApp.Models
{
    public class GoogleUser
    {
        public string Name { get; set; }

        public string Email { get; set; }

        public Uri Picture { get; set; }
    }
}
