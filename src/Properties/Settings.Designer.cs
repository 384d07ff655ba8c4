namespace OCRNotesTray.Properties;

[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.4.0.0")]
internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
    
    private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
    
    public static Settings Default {
        get {
            return defaultInstance;
        }
    }
    
    [global::System.Configuration.UserScopedSettingAttribute()]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Configuration.DefaultSettingValueAttribute("False")]
    public bool AutoStart {
        get {
            return ((bool)(this["AutoStart"]));
        }
        set {
            this["AutoStart"] = value;
        }
    }
    
    [global::System.Configuration.UserScopedSettingAttribute()]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Configuration.DefaultSettingValueAttribute("True")]
    public bool MinimizeToTray {
        get {
            return ((bool)(this["MinimizeToTray"]));
        }
        set {
            this["MinimizeToTray"] = value;
        }
    }
    
    [global::System.Configuration.UserScopedSettingAttribute()]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Configuration.DefaultSettingValueAttribute("8889")]
    public int ServerPort {
        get {
            return ((int)(this["ServerPort"]));
        }
        set {
            this["ServerPort"] = value;
        }
    }
    
    [global::System.Configuration.UserScopedSettingAttribute()]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Configuration.DefaultSettingValueAttribute("True")]
    public bool ShowNotifications {
        get {
            return ((bool)(this["ShowNotifications"]));
        }
        set {
            this["ShowNotifications"] = value;
        }
    }
    
    [global::System.Configuration.UserScopedSettingAttribute()]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Configuration.DefaultSettingValueAttribute("True")]
    public bool ClipboardHistory {
        get {
            return ((bool)(this["ClipboardHistory"]));
        }
        set {
            this["ClipboardHistory"] = value;
        }
    }
    
    [global::System.Configuration.UserScopedSettingAttribute()]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Configuration.DefaultSettingValueAttribute("100")]
    public int HistoryLimit {
        get {
            return ((int)(this["HistoryLimit"]));
        }
        set {
            this["HistoryLimit"] = value;
        }
    }
    
    [global::System.Configuration.UserScopedSettingAttribute()]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Configuration.DefaultSettingValueAttribute("")]
    public string PreferredIP {
        get {
            return ((string)(this["PreferredIP"]));
        }
        set {
            this["PreferredIP"] = value;
        }
    }
    
    [global::System.Configuration.UserScopedSettingAttribute()]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Configuration.DefaultSettingValueAttribute("True")]
    public bool MaterialDesignEnabled {
        get {
            return ((bool)(this["MaterialDesignEnabled"]));
        }
        set {
            this["MaterialDesignEnabled"] = value;
        }
    }
    
    [global::System.Configuration.UserScopedSettingAttribute()]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Configuration.DefaultSettingValueAttribute("material-light")]
    public string MaterialThemeKey {
        get {
            return ((string)(this["MaterialThemeKey"]));
        }
        set {
            this["MaterialThemeKey"] = value;
        }
    }
}
