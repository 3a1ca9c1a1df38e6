/*
 * Wraps an INSProfile so that its name and GUID read as plain properties, which lets profiles be
 * listed as items and compared by identity.
 */
using NahimicSettingsControlLib;
using System;

namespace ZaldeNix
{
    public class NSProfile
    {
        public INSProfile INSProfile { get; private set; }

        public NSProfile(INSProfile insProfile)
        {
            this.INSProfile = insProfile;
        }

        /// <summary>
        /// Each read calls into the wrapped profile; nothing is cached.
        /// </summary>
        public string Name
        {
            get
            {
                string text;
                INSProfile.GetName(out text);
                return text;
            }
        }

        public Guid ID
        {
            get
            {
                Guid result;
                INSProfile.GetId(out result);
                return result;
            }
        }

        /// <summary>
        /// Returns the name, so a list that shows items by ToString displays the profile name.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Compares by ID only, so two wrappers around different INSProfile objects for the same
        /// profile are equal. A null argument throws on the ID read.
        /// </summary>
        public bool Equals(NSProfile profile)
        {
            return ID == profile.ID;
        }
    }
}
