/*
 * Binds a WPF user control to either one setting or a list of settings kept in the stores of a
 * shared settings service, and passes change notifications to derived controls through the virtual
 * Notify(eSetting). Coercion makes NSetting and NSettingList exclude each other. A change to
 * either of them, to the profile id or to the application, and the Loaded event, rebuild the
 * cached opened settings in UpdateInternalSettings. That method takes the source kind from the
 * first setting and opens the global, application or profile store through GetStore. The control
 * registers as an observer: SettingChanged queues each reported change on the dispatcher, filters
 * it with IsObserving and calls Notify while IsMuted is true.
 */
using NahimicSettingsControlLib;
using NahimicSettingsIPCLib;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ZaldeNix
{
    public class ObnenexSettingsUserControlBase : UserControl, INahimicSettingsObserver
    {
        /// <summary>
        /// The default unknownSetting means no single setting is chosen; coercion forces the value
        /// back to unknownSetting while NSettingList holds a list.
        /// </summary>
        public static readonly DependencyProperty NSettingProperty =
            DependencyProperty.Register(
                "NSetting", 
                typeof(ENahimicSetting),
                typeof(ObnenexSettingsUserControlBase),
                new PropertyMetadata(ENahimicSetting.unknownSetting, new PropertyChangedCallback(OnNSettingChanged),  new CoerceValueCallback(CoerceSetting)));

        /// <summary>
        /// Validation rejects a list whose entries come from different sources, so one store can
        /// open all of them. Coercion turns an empty list into null and drops any list while
        /// NSetting is set.
        /// </summary>
        public static readonly DependencyProperty NSettingListProperty =
            DependencyProperty.Register(
                "NSettingList",
                typeof(ObservableCollection<ObnenexSettingEntry>),
                typeof(ObnenexSettingsUserControlBase),
                new FrameworkPropertyMetadata( null, new PropertyChangedCallback(OnNSettingListChanged), new CoerceValueCallback(CoerceSettingList)),
                new ValidateValueCallback(IsValidSettingList));
                    

        /// <summary>
        /// Coercion reads _ENSettingSource, which is only known after UpdateInternalSettings has
        /// resolved a setting, so an id set before that passes unchanged.
        /// </summary>
        public static readonly DependencyProperty NSProfileIdProperty =
           DependencyProperty.Register(
               "NSProfileId",
               typeof(Guid),
               typeof(ObnenexSettingsUserControlBase),
               new FrameworkPropertyMetadata(Guid.Empty, new PropertyChangedCallback(OnNSProfileIdChanged), new CoerceValueCallback(CoerceNSProfileId)));
                   

        


        // NSetting
        private EObnenexSettingSource _ENSettingSource = EObnenexSettingSource.undefined; 
        
        // NSettingList
        private bool _subscribeToNSettingDone;
        /// <summary>
        /// The setting ids, with _NSettingList holding the opened settings at the same indices;
        /// both are null until a setting or list is resolved.
        /// </summary>
        private List<ENahimicSetting> _ENSettingList = null;
        private List<INSSetting> _NSettingList = null;
        private INSStore _NSGlobalStore;
        private INSApplication _NSApplication = null;
        /// <summary>
        /// The GUID fields hold the application and profile ids that IsObserving compares incoming
        /// changes against.
        /// </summary>
        private Guid _NSApplicationGUID = Guid.Empty;
        private INSStore _NSApplicationStore;
        private INSProfile _NSProfile = null;
        private Guid _NSProfileGUID = Guid.Empty;
        private INSStore _NSProfileStore;
        
        /// <summary>
        /// Set by the first Loaded event; until then a profile change rebuilds the caches but does
        /// not call Notify.
        /// </summary>
        private bool _loaded = false;


        /// <summary>
        /// Compares each entry's source with the one before it: sources profile, profile,
        /// application fail at the third entry. An entry whose source comes back undefined is never
        /// counted as a mismatch, and the entry after it is not compared. Null and empty lists are
        /// valid.
        /// </summary>
        private static bool IsValidSettingList(object value)
        {
            if (value == null)
            {
                return true;
            }
 
            var previousSource = EObnenexSettingSource.undefined;
            ObservableCollection<ObnenexSettingEntry> settingList = (ObservableCollection<ObnenexSettingEntry>)value;
            var currentSource = EObnenexSettingSource.undefined;
            foreach (var obnenexSettingEntry in settingList)
            {
                NahimicSettingsControl.s_NahimicSettings.GetSettingSource(obnenexSettingEntry.NSetting, out currentSource);
                if ( currentSource != previousSource && previousSource != EObnenexSettingSource.undefined )
                {
                    return false;
                }
                previousSource = currentSource;
            }
            return true;
        }

        private static object CoerceSetting(DependencyObject d, object value)
        {
            ObnenexSettingsUserControlBase control = (ObnenexSettingsUserControlBase)d;

            // Together with CoerceSettingList, whichever property is set first wins: setting
            // NSetting to a real value while a two-entry list is set leaves NSetting at
            // unknownSetting.
            if ( control.NSettingList != null )
            {
                return ENahimicSetting.unknownSetting; 
            }
            else
            {
                return value;
            }
        }

        private static object CoerceSettingList(DependencyObject d, object value)
        {
            ObnenexSettingsUserControlBase control = (ObnenexSettingsUserControlBase)d;

            if ( control.NSetting != ENahimicSetting.unknownSetting )
            {
                return null;
            }
            else
            {
                if (value !=null )
                {
                    ObservableCollection<ObnenexSettingEntry> settingList = (ObservableCollection<ObnenexSettingEntry>)value;
                    // An empty collection becomes null, so UpdateInternalSettings never reads
                    // element 0 of an empty id list.
                    if (settingList.Count == 0)
                    {
                        return null;
                    }
                }
                return value;
            }
        }

        private static void OnNSettingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ObnenexSettingsUserControlBase control = (ObnenexSettingsUserControlBase)d;
            // WPF calls this only when the coerced value actually changes, so a value coerced back
            // to the old one triggers no rebuild.
            control.UpdateInternalSettings();
        }

        private static void OnNSettingListChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ObnenexSettingsUserControlBase control = (ObnenexSettingsUserControlBase)d;            
            control.UpdateInternalSettings();
        }

        private static void OnNSProfileIdChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ObnenexSettingsUserControlBase control = (ObnenexSettingsUserControlBase)d;
            control.OnProfileChanged((Guid)e.NewValue);
        }

        private static object CoerceNSProfileId(DependencyObject d, object value)
        {
            ObnenexSettingsUserControlBase control = (ObnenexSettingsUserControlBase)d;

            // Settings stored globally or per application have no profile, so their profile id is
            // forced to Guid.Empty.
            if ((control._ENSettingSource != EObnenexSettingSource.isForCurrentProfile) && (control._ENSettingSource != EObnenexSettingSource.undefined))
            {
                return Guid.Empty;
            }
            else
            {
                return value;
            }
        }

        public virtual Boolean IsBlind
        {
            get;
            set;
        }

        /// <summary>
        /// True only while Notify runs for a change reported through SettingChanged, so overrides
        /// can tell that call apart from the Notify calls made after an application or profile
        /// change.
        /// </summary>
        public virtual Boolean IsMuted
        {
            get;
            set;
        }

        /// <summary>
        /// Called once when the dispatcher starts shutting down while the control is still
        /// subscribed.
        /// </summary>
        protected virtual void Shutdown()
        {
        }

        public ObnenexSettingsUserControlBase()
        {
            IsBlind = false;
            IsMuted = false;

            // Subscribing happens in the constructor, before any setting is known. IsObserving
            // filters out changes until the internal lists have been built. Unloaded unsubscribes,
            // so a control taken out of the UI is released; Loaded subscribes again.
            SubscribeToNotification();

            this.Loaded += ObnenexSettingsUserControlBase_Loaded;
            this.Unloaded += ObnenexSettingsUserControlBase_Unloaded;
        }

        ~ObnenexSettingsUserControlBase()
        {
            this.Loaded -= ObnenexSettingsUserControlBase_Loaded;
        }


        /// <summary>
        /// Subscribes again after an Unloaded event, then rebuilds the caches from the property
        /// values present at load time. Loading itself calls no Notify.
        /// </summary>
        private void ObnenexSettingsUserControlBase_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_subscribeToNSettingDone)
            {
                SubscribeToNotification();
            }
            UpdateInternalSettings();
            _loaded = true;
        }

        private void ObnenexSettingsUserControlBase_Unloaded(object sender, RoutedEventArgs e)
        {
            UnsubscribeFromNotification();
        }

        public ENahimicSetting NSetting
        {
            get { return (ENahimicSetting)GetValue(NSettingProperty); }
            set { SetValue(NSettingProperty, value); }
        }

        public ObservableCollection<ObnenexSettingEntry> NSettingList
        {
            get { return (ObservableCollection<ObnenexSettingEntry>)GetValue(NSettingListProperty); }
            set { SetValue(NSettingListProperty, value); }
        }

        /// <summary>
        /// The first opened setting, or null when no setting is resolved or no store could be
        /// opened.
        /// </summary>
        public INSSetting NSSetting
        {
            get 
            {
                if (_NSettingList == null)
                {
                    return null;
                }

                if (_NSettingList.Count == 0 )
                {
                    return null;
                }
                return _NSettingList[0];
            }
        }

        public List<INSSetting> NSSettingList
        {
            get
            {
                return _NSettingList;
            }
        }

        public INSApplication NSApplication
        {
            get
            {
                return _NSApplication;
            }
            set
            {
                // The source is only known after a setting has been resolved, so setting an
                // application before that throws because the source is still undefined.
                if ( _ENSettingSource != EObnenexSettingSource.isForCurrentApplicationOnly)
                {
                    throw new Exception("try to set an application on a control not for Application");
                }

                _NSApplication = value;
                if ( _NSApplication != null )
                {
                    _NSApplication.GetId(out _NSApplicationGUID);
                }
                else
                {
                    // With the id and store cleared, GetStore falls back to the default
                    // application on the rebuild below.
                    _NSApplicationGUID = Guid.Empty;
                    _NSApplicationStore = null;
                }
                UpdateInternalSettings();
                Notify();
            }
        }

        public Guid NSProfileId
        {
            get
            {
                return (Guid)GetValue(NSProfileIdProperty);
            }
            set
            {
                SetValue(NSProfileIdProperty, value);
            }
        }

        /// <summary>
        /// Opens the profile for NSProfileId again on every read instead of returning the cached
        /// _NSProfile.
        /// </summary>
        public INSProfile NSProfile
        {
            get
            {
                INSProfile profile = null;
                NahimicSettingsControl.s_NahimicSettings.OpenProfile(NSProfileId, out profile); 
                return profile;
            }
            
        }

        private void OnProfileChanged(Guid profileId)
        {
            _NSProfileGUID = profileId;
            _NSProfile = null;
            // If the profile cannot be opened, the id and store are cleared. GetStore then falls
            // back to the default profile and takes its id.
            NahimicSettingsControl.s_NahimicSettings.OpenProfile(profileId, out _NSProfile);
            if (_NSProfile == null)
            {
                _NSProfileGUID = Guid.Empty;
                _NSProfileStore = null;
            }
            UpdateInternalSettings();

            // Before loading, the caches are still rebuilt, but derived controls get no Notify,
            // and Loaded does not send one later.
            if ( !_loaded)
            {
                Console.WriteLine("Profile change notification received BEFORE Control is loaded !!!");
                return;
            }

            Notify();
        }


        private void UpdateInternalSettings()
        {
            // Both caches are cleared first, so with neither NSetting nor NSettingList set the
            // control ends with null lists and IsObserving rejects every change.
            _ENSettingList = null;
            _NSettingList = null;

            // A single NSetting takes precedence; the list is read only when NSetting is
            // unknownSetting.
            if (NSetting != ENahimicSetting.unknownSetting)
            {
                _ENSettingList = new List<ENahimicSetting> { NSetting };
            }
            else
            {
                if (NSettingList != null)
                {
                    _ENSettingList = new List<ENahimicSetting>();
                    foreach (var obnenexSettingEntry in NSettingList)
                    {
                        _ENSettingList.Add(obnenexSettingEntry.NSetting);
                    }
                }
                else
                {
                    return;
                }
            }

            // The source comes from the first id only, and the store chosen for it opens every id
            // in the list.
            NahimicSettingsControl.s_NahimicSettings.GetSettingSource(_ENSettingList[0], out _ENSettingSource);

            INSSetting nsSetting;
            var store = GetStore();
            // If no store is returned, _ENSettingList stays filled while _NSettingList stays null,
            // and Notify and IsObserving treat the control as unresolved.
            if (store != null)
            {
                _NSettingList = new List<INSSetting>();
                foreach (var setting in _ENSettingList)
                {
                    // Settings are appended in the order of _ENSettingList, so index i matches in
                    // both lists and NSSetting returns the setting for the first id.
                    store.OpenSetting(setting, out nsSetting);
                    _NSettingList.Add(nsSetting);
                }
            }

        }

        /// <summary>
        /// Opens the store that matches the setting source and caches it in the matching field. An
        /// application or profile that is not set falls back to the default one, whose id
        /// IsObserving then matches. An undefined source throws.
        /// </summary>
        INSStore GetStore()
        {
            INSStore store = null;

            switch (_ENSettingSource)
            {
                case EObnenexSettingSource.internalSetting:
                    NahimicSettingsControl.s_NahimicSettings.OpenStore(out _NSGlobalStore);
                    store = _NSGlobalStore;
                    break;
                case EObnenexSettingSource.isForCurrentApplicationOnly:
                    if (_NSApplication != null)
                    {
                        _NSApplication.OpenStore(out _NSApplicationStore);
                    }
                    else
                    {
                        INSApplication defaultApp; 
                        NahimicSettingsControl.s_NahimicSettings.OpenDefaultApplication(out defaultApp);
                        defaultApp.OpenStore(out _NSApplicationStore);
                        defaultApp.GetId(out _NSApplicationGUID);
                    }
                    store = _NSApplicationStore;
                    break;
                case EObnenexSettingSource.isForCurrentProfile:
                    if ( _NSProfile != null)
                    {
                        _NSProfile.OpenStore(out _NSProfileStore);
                    }
                    else
                    {
                        INSProfile defaultProfile;
                        NahimicSettingsControl.s_NahimicSettings.OpenDefaultProfile(out defaultProfile);
                        defaultProfile.OpenStore(out _NSProfileStore);
                        defaultProfile.GetId(out _NSProfileGUID);
                    }
                    store = _NSProfileStore;
                    break;
                default:
                    throw new Exception("Type of Setting not managed");
            }

            return store;
        }

        void Notify ()
        {
            // Nothing is sent when no store was opened, even if ids were resolved.
            if (_NSettingList == null)
            {
                return;
            }

            // Calls the per-setting override once for each id, in list order.
            foreach ( var eSetting in _ENSettingList)
            {
                Notify(eSetting);
            }
        }

        /// <summary>
        /// Override point for derived controls; the base does nothing.
        /// </summary>
        public virtual void Notify(ENahimicSetting eSetting)
        {  }

        void SubscribeToNotification()
        {
            NahimicSettingsControl.s_NahimicSettingsObserverHandler.Subscribe(this);
            // Unregisters the observer when the dispatcher shuts down, even if Unloaded never
            // fires.
            this.Dispatcher.ShutdownStarted += Dispatcher_ShutdownStarted;
            _subscribeToNSettingDone = true;
        }

        void UnsubscribeFromNotification()
        {
            // The flag makes a second call harmless, so Unloaded followed by dispatcher shutdown
            // unregisters only once.
            if (_subscribeToNSettingDone)
            {
                NahimicSettingsControl.s_NahimicSettingsObserverHandler.Unsubscribe(this);
                this.Dispatcher.ShutdownStarted -= Dispatcher_ShutdownStarted;
                _subscribeToNSettingDone = false;
            }
        }

        void Dispatcher_ShutdownStarted(object sender, EventArgs e)
        {
            // A control already unloaded is no longer subscribed, so it gets no Shutdown call.
            if (_subscribeToNSettingDone)
            {
                UnsubscribeFromNotification();
                Shutdown();
            }
        }


        // PART_CONTROL
        public void SettingChanged(ENahimicSetting value, INSApplication nsApplication, INSProfile nsProfile)
        {
            // Queues the work on the control's dispatcher, so IsObserving and Notify run on its
            // thread after SettingChanged has returned. The filter then checks the cached state at
            // that later moment, not at the moment the change was reported.
            this.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(delegate
                {
                    if (IsObserving(value, nsApplication, nsProfile))
                    {
                        lock (this)
                        {
                            // IsMuted is set only around this Notify call, and the lock keeps this
                            // toggle from overlapping with other code that locks the control.
                            IsMuted = true;
                            Notify(value);
                            IsMuted = false;
                        }
                    }

                }));
        }

        /// <summary>
        /// Changes to the stream list are ignored.
        /// </summary>
        public void StreamListChanged()
        {
        }

        /// <summary>
        /// A change passes only if its id is among the resolved ids and, for application or profile
        /// sources, if the reported owner id matches the cached GUID. A profile-source control with
        /// cached id G accepts a change from profile G and ignores one from any other profile.
        /// Internal settings pass for any owner.
        /// </summary>
        public virtual bool IsObserving(ENahimicSetting eSetting, INSApplication nsApplication, INSProfile nsProfile)
        {
            if (_NSettingList == null || _ENSettingList == null)
            {
                return false;
            }

            if ( !_ENSettingList.Contains(eSetting) )
            {
                return false;
            }

            switch (_ENSettingSource)
            {
                case EObnenexSettingSource.isForCurrentApplicationOnly:
                    Guid applicationId;
                    nsApplication.GetId(out applicationId);
                    if (applicationId != _NSApplicationGUID)
                    {
                        return false;
                    }
                    break;
                case EObnenexSettingSource.isForCurrentProfile:
                    Guid profileId;
                    nsProfile.GetId(out profileId);
                    if (profileId != _NSProfileGUID)
                    {
                        return false;
                    }
                    break;
                // Global settings have a single store, so no owner comparison is needed.
                case EObnenexSettingSource.internalSetting:
                    break;
                default:
                    throw new Exception("Type of Setting not managed");
            }

            return true;
        }


        

    }
}
