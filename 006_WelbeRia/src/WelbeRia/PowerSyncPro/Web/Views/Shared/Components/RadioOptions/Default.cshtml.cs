/*
 * Defines the settings for a group of radio buttons and for each option in that group.
 */
using System.Collections.Generic;

namespace WelbeRia.PowerSyncPro.Web.Views.Shared.Components.RadioOptions;

public class RadioOptionsViewModel
{
    public string Label { get; set; }
    public string Name { get; set; }
    public bool IsRequired { get; set; }
    public bool IsReadOnly { get; set; }
    public string SelectedValue { get; set; }
    public bool IsVertical { get; set; }
    public bool IsDoubleSize { get; set; }
    public string ExtraInputAttributes { get; set; }
    public List<RadioOptionViewModel> RadioOptions { get; set; }
    /// <summary>
    /// In the Bootstrap grid, a double-size group takes half a medium-width row with col-md-6, and
    /// any other group takes a quarter of the row with col-md-3.
    /// </summary>
    public string GetColumnSizeClass() => IsDoubleSize ? "col-md-6" : "col-md-3";
    /// <summary>
    /// IsView is a second name for IsReadOnly, so reading or writing either one uses the same
    /// value.
    /// </summary>
    public bool IsView { get => IsReadOnly; set => IsReadOnly = value; }
}

public class RadioOptionViewModel
{
    public string Label { get; set; }
    public string Value { get; set; }
    /// <summary>
    /// Text is a second name for Label, so setting either one sets both.
    /// </summary>
    public string Text { get => Label; set => Label = value; }
}
