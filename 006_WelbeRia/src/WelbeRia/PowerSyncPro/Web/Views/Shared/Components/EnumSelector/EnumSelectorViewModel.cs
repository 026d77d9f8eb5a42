/*
 * Carries the settings that an enum drop-down view needs, as set by EnumSelectorViewComponent.
 */
using System;

namespace WelbeRia.PowerSyncPro.Web.Views.Shared.Components.EnumSelector;

public class EnumSelectorViewModel
{
    public string Name { get; set; }
    public string Id { get; set; }
    public string Label { get; set; }
    public Type EnumType { get; set; }
    public int? SelectedValue { get; set; }
    public bool IsRequired { get; set; }
    public bool IsReadOnly { get; set; }
    /// <summary>
    /// True exactly when the caller passed includeRow as false.
    /// </summary>
    public bool IsHalfSize { get; set; }
    public bool IsDisabled { get; set; }
    public bool IncludeEmptyEntry { get; set; }
    /// <summary>
    /// Copied from the ignoreValue argument, and null unless the caller gives one.
    /// </summary>
    public int? IgnoreValue { get; set; }
    public string InputDataAttribute { get; set; }
}
