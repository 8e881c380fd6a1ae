namespace SpotlightDesktopWidget.Properties
{
    /// <summary>
    /// The window's saved bounds, one slot for a single screen and one for several.
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("0")]
        public int SingleWindowLeft
        {
            get => (int)this["SingleWindowLeft"];
            set => this["SingleWindowLeft"] = value;
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("0")]
        public int SingleWindowTop
        {
            get => (int)this["SingleWindowTop"];
            set => this["SingleWindowTop"] = value;
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("0")]
        public int SingleWindowWidth
        {
            get => (int)this["SingleWindowWidth"];
            set => this["SingleWindowWidth"] = value;
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("0")]
        public int SingleWindowHeight
        {
            get => (int)this["SingleWindowHeight"];
            set => this["SingleWindowHeight"] = value;
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("0")]
        public int MultiWindowLeft
        {
            get => (int)this["MultiWindowLeft"];
            set => this["MultiWindowLeft"] = value;
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("0")]
        public int MultiWindowTop
        {
            get => (int)this["MultiWindowTop"];
            set => this["MultiWindowTop"] = value;
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("0")]
        public int MultiWindowWidth
        {
            get => (int)this["MultiWindowWidth"];
            set => this["MultiWindowWidth"] = value;
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("0")]
        public int MultiWindowHeight
        {
            get => (int)this["MultiWindowHeight"];
            set => this["MultiWindowHeight"] = value;
        }
    }
}
