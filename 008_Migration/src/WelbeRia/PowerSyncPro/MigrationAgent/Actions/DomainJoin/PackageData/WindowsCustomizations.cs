/*
 * Defines the XmlSerializer object model for a Windows provisioning customizations file. The root
 * element is WindowsCustomizations with no namespace. PackageConfig is read from the ICD
 * package-config namespace and Settings from the windows-provisioning namespace. BulkTokenReader
 * deserializes into this model and follows Settings, Customizations, Common, Accounts, Azure and
 * then BPRT. Every type shown is a property bag over a private field, with element names equal to
 * property names. Elements that are absent leave a null or default value, and elements with no
 * matching property are ignored rather than rejected.
 */
namespace WelbeRia.PowerSyncPro.MigrationAgent.Actions.DomainJoin.PackageData;

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
[System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
[System.Serializable()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class WindowsCustomizations {
    
    /// <summary>
    /// Matched only in the urn:schemas-Microsoft-com:Windows-ICD-Package-Config.v1.0 namespace set
    /// on its property. XML namespace URIs compare case-sensitively, so the capital letters must
    /// match the package text exactly, or the element is skipped and this stays null.
    /// </summary>
    private PackageConfig packageConfigField;
    
    /// <summary>
    /// Start of the token lookup chain. It stays null when no Settings element in the
    /// windows-provisioning namespace is present.
    /// </summary>
    private Settings settingsField;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Namespace="urn:schemas-Microsoft-com:Windows-ICD-Package-Config.v1.0")]
    public PackageConfig PackageConfig {
        get {
            return this.packageConfigField;
        }
        set {
            this.packageConfigField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Namespace="urn:schemas-microsoft-com:windows-provisioning")]
    public Settings Settings {
        get {
            return this.settingsField;
        }
        set {
            this.settingsField = value;
        }
    }
}

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:schemas-Microsoft-com:Windows-ICD-Package-Config.v1.0")]
[System.Xml.Serialization.XmlRootAttribute(Namespace="urn:schemas-Microsoft-com:Windows-ICD-Package-Config.v1.0", IsNullable=false)]
[System.Serializable()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class PackageConfig {
    
    /// <summary>
    /// Kept as raw text, so no format is checked during deserialization.
    /// </summary>
    private string idField;
    
    private string nameField;
    
    /// <summary>
    /// Parsed as a decimal, so text such as 1.0 reads as 1.0m. Text that is not a decimal, such as
    /// 1.2.3, makes Deserialize throw, which ends BulkTokenReader's whole search.
    /// </summary>
    private decimal versionField;
    
    private string ownerTypeField;
    
    /// <summary>
    /// Read as a byte, so only 0 to 255 deserialize. A value such as 256 or -1 throws during
    /// deserialization.
    /// </summary>
    private byte rankField;
    
    /// <summary>
    /// Typed as object, so the serializer keeps the element's content without converting it to a
    /// string or number.
    /// </summary>
    private object notesField;
    
    /// <remarks/>
    public string ID {
        get {
            return this.idField;
        }
        set {
            this.idField = value;
        }
    }
    
    /// <remarks/>
    public string Name {
        get {
            return this.nameField;
        }
        set {
            this.nameField = value;
        }
    }
    
    /// <remarks/>
    public decimal Version {
        get {
            return this.versionField;
        }
        set {
            this.versionField = value;
        }
    }
    
    /// <remarks/>
    public string OwnerType {
        get {
            return this.ownerTypeField;
        }
        set {
            this.ownerTypeField = value;
        }
    }
    
    /// <remarks/>
    public byte Rank {
        get {
            return this.rankField;
        }
        set {
            this.rankField = value;
        }
    }
    
    /// <remarks/>
    public object Notes {
        get {
            return this.notesField;
        }
        set {
            this.notesField = value;
        }
    }
}

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:schemas-microsoft-com:windows-provisioning")]
[System.Xml.Serialization.XmlRootAttribute(Namespace="urn:schemas-microsoft-com:windows-provisioning", IsNullable=false)]
[System.Serializable()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class Settings {
    
    /// <summary>
    /// Next link in the token chain. If the Customizations element is missing, this stays null and
    /// the lookup yields null.
    /// </summary>
    private SettingsCustomizations customizationsField;
    
    /// <remarks/>
    public SettingsCustomizations Customizations {
        get {
            return this.customizationsField;
        }
        set {
            this.customizationsField = value;
        }
    }
}

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:schemas-microsoft-com:windows-provisioning")]
[System.Serializable()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class SettingsCustomizationsCommon {
    
    /// <summary>
    /// Leads to the Azure section that holds the token. The OOBE and Policies siblings are
    /// deserialized too but are not on the token's path.
    /// </summary>
    private SettingsCustomizationsCommonAccounts accountsField;
    
    private SettingsCustomizationsCommonOOBE oOBEField;
    
    private SettingsCustomizationsCommonPolicies policiesField;
    
    /// <remarks/>
    public SettingsCustomizationsCommonAccounts Accounts {
        get {
            return this.accountsField;
        }
        set {
            this.accountsField = value;
        }
    }
    
    /// <remarks/>
    public SettingsCustomizationsCommonOOBE OOBE {
        get {
            return this.oOBEField;
        }
        set {
            this.oOBEField = value;
        }
    }
    
    /// <remarks/>
    public SettingsCustomizationsCommonPolicies Policies {
        get {
            return this.policiesField;
        }
        set {
            this.policiesField = value;
        }
    }
}

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:schemas-microsoft-com:windows-provisioning")]
[System.Serializable()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class SettingsCustomizationsCommonAccountsAzure {
    
    private string authorityField;
    
    /// <summary>
    /// The value BulkTokenReader returns. It stays null when the BPRT element is missing, which the
    /// reader logs as a warning before moving to the next image.
    /// </summary>
    private string bPRTField;
    
    /// <remarks/>
    public string Authority {
        get {
            return this.authorityField;
        }
        set {
            this.authorityField = value;
        }
    }
    
    /// <remarks/>
    public string BPRT {
        get {
            return this.bPRTField;
        }
        set {
            this.bPRTField = value;
        }
    }
}

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:schemas-microsoft-com:windows-provisioning")]
[System.Serializable()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class SettingsCustomizationsCommonOOBEDesktop {
    
    /// <summary>
    /// Kept as a string rather than bool, so any text, including values other than true or false,
    /// deserializes without error.
    /// </summary>
    private string hideOobeField;
    
    /// <remarks/>
    public string HideOobe {
        get {
            return this.hideOobeField;
        }
        set {
            this.hideOobeField = value;
        }
    }
}

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:schemas-microsoft-com:windows-provisioning")]
[System.Serializable()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class SettingsCustomizationsCommonPolicies {
    
    private SettingsCustomizationsCommonPoliciesApplicationManagement applicationManagementField;
    
    /// <remarks/>
    public SettingsCustomizationsCommonPoliciesApplicationManagement ApplicationManagement {
        get {
            return this.applicationManagementField;
        }
        set {
            this.applicationManagementField = value;
        }
    }
}

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:schemas-microsoft-com:windows-provisioning")]
[System.Serializable()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class SettingsCustomizationsCommonPoliciesApplicationManagement {
    
    /// <summary>
    /// Also a string, so its text is not checked as a boolean during deserialization.
    /// </summary>
    private string allowAllTrustedAppsField;
    
    /// <remarks/>
    public string AllowAllTrustedApps {
        get {
            return this.allowAllTrustedAppsField;
        }
        set {
            this.allowAllTrustedAppsField = value;
        }
    }
}
