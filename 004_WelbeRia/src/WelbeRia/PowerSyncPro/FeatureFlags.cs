/*
 * Groups the string keys used to look up feature flags. RunGarbageCollection maps to the key
 * "EnableGarbageCollection".
 */
using System;

namespace WelbeRia.PowerSyncPro;

public class FeatureFlags
{
    #region Feature Flags
    public const string RunGarbageCollection = "EnableGarbageCollection";
    public const string AllowEntraIdCloudChoice = "AllowEntraIdCloudChoice";
    public const string FeatureName_EnableImportConfig = "EnableImportConfig";
    #endregion
}
