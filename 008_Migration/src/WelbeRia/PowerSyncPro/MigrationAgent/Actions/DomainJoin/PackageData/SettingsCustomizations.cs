namespace WelbeRia.PowerSyncPro.MigrationAgent.Actions.DomainJoin.PackageData;

// The levels of the provisioning package's settings tree that WindowsCustomizations.cs refers to
// (Settings/Customizations/Common/{Accounts/Azure, OOBE/Desktop}), in the same xsd-generated style.

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:schemas-microsoft-com:windows-provisioning")]
[System.Serializable()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class SettingsCustomizations {

    private SettingsCustomizationsCommon commonField;

    /// <remarks/>
    public SettingsCustomizationsCommon Common {
        get {
            return this.commonField;
        }
        set {
            this.commonField = value;
        }
    }
}

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:schemas-microsoft-com:windows-provisioning")]
[System.Serializable()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class SettingsCustomizationsCommonAccounts {

    private SettingsCustomizationsCommonAccountsAzure azureField;

    /// <remarks/>
    public SettingsCustomizationsCommonAccountsAzure Azure {
        get {
            return this.azureField;
        }
        set {
            this.azureField = value;
        }
    }
}

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:schemas-microsoft-com:windows-provisioning")]
[System.Serializable()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class SettingsCustomizationsCommonOOBE {

    private SettingsCustomizationsCommonOOBEDesktop desktopField;

    /// <remarks/>
    public SettingsCustomizationsCommonOOBEDesktop Desktop {
        get {
            return this.desktopField;
        }
        set {
            this.desktopField = value;
        }
    }
}
