namespace symenia.Mobile.BeyondScheduler.UI.Properties {
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("symenia.Mobile.BeyondScheduler.UI.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Scheduler for Windows Mobile
        ///Version: {0}
        ///OS: {1}
        ///Memory used: {2}.
        /// </summary>
        internal static string AboutBeyondSync {
            get {
                return ResourceManager.GetString("AboutBeyondSync", resourceCulture);
            }
        }
    }
}
