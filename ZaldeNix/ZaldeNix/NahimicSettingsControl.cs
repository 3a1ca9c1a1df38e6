/*
 * Holds one process-wide NSControl and one observer handler, which registers itself with that
 * control as its notification client when it is created. The handler keeps a locked list of
 * observers. It passes each setting or stream-list notification from the control to every observer
 * that is not blind at that moment, together with the application or profile that the notification
 * names. Notifications about applications and profiles being added, removed or changed are
 * accepted and dropped.
 */
using NahimicSettingsControlLib;
using NahimicSettingsIPCLib;
using System.Collections.Generic;

namespace ZaldeNix
{
    /// <summary>
    /// The settings service's control object shared by every settings control, and the handler
    /// that passes its notifications on to the subscribed observers.
    /// </summary>
    public static class NahimicSettingsControl
    {
        /// <summary>
        /// Static fields initialize in textual order, so this control exists before the handler
        /// below reads it in its constructor; swapping the two lines would make the handler
        /// register on null.
        /// </summary>
        public static NSControl s_NahimicSettings = new NSControl();
        public static NahimicSettingsObserverHandler s_NahimicSettingsObserverHandler = new NahimicSettingsObserverHandler();
    }

    public class NahimicSettingsObserverHandler : INSNotificationClient
    {
        private readonly List<INahimicSettingsObserver> _observers = new List<INahimicSettingsObserver>();

        public NahimicSettingsObserverHandler()
        {
            // The register call takes the client by ref, and `this` cannot be passed by ref in a
            // class, so the handler goes through a local variable.
            INSNotificationClient client = this;
            NahimicSettingsControl.s_NahimicSettings.RegisterNotificationClient(ref client);
        }

        public void Subscribe(INahimicSettingsObserver observer)
        {
            lock (_observers)
            {
                // Adding the same observer twice makes it hear each change twice; Remove takes out
                // one entry per call.
                _observers.Add(observer);
            }
        }

        public void Unsubscribe(INahimicSettingsObserver observer)
        {
            lock (_observers)
            {
                _observers.Remove(observer);
            }
        }

        /// <summary>
        /// The subscribed observers that are not blind, copied so that one may unsubscribe while
        /// it is told.
        /// </summary>
        private List<INahimicSettingsObserver> Listening()
        {
            lock (_observers)
            {
                // IsBlind is read while the copy is made, and the lock covers only the copy, so
                // observers run after it is released and do not hold up Subscribe or Unsubscribe
                // on other threads.
                return _observers.FindAll(observer => !observer.IsBlind);
            }
        }

        public void GlobalSettingChanged(ENahimicSetting value)
        {
            // A global change names neither an application nor a profile, so both are passed as
            // null.
            Listening().ForEach(observer => observer.SettingChanged(value, null, null));
        }

        public void ApplicationSettingChanged(INSApplication nsApplication, ENahimicSetting value)
        {
            Listening().ForEach(observer => observer.SettingChanged(value, nsApplication, null));
        }

        public void ProfileSettingChanged(INSProfile nsProfile, ENahimicSetting value)
        {
            Listening().ForEach(observer => observer.SettingChanged(value, null, nsProfile));
        }

        public void GlobalStreamListChanged()
        {
            Listening().ForEach(observer => observer.StreamListChanged());
        }

        public void ApplicationStreamListChanged(INSApplication nsApplication)
        {
            // The application is not passed on; observers learn only that a stream list changed.
            Listening().ForEach(observer => observer.StreamListChanged());
        }

        /// <summary>
        /// This notification and the five below are part of the client interface and are ignored.
        /// </summary>
        public void ApplicationChanged(INSApplication nsApplication)
        {
        }

        public void ProfileAdded(INSProfile nsProfile)
        {
        }

        public void ProfileRemoved(INSProfile nsProfile)
        {
        }

        public void ApplicationAdded(INSApplication nsApplication)
        {
        }

        public void ApplicationRemoved(INSApplication nsApplication)
        {
        }

        public void ProfileChanged(INSProfile nsProfile)
        {
        }
    }
}
