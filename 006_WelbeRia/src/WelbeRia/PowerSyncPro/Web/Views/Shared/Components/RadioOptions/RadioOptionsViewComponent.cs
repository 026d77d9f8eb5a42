/*
 * Builds the model for a radio-button group view from either an enum type or a supplied array of
 * (text, value) pairs. Each enum member becomes an option with its name as text and its integer
 * value as value. With neither source given, the option list is empty.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using System.Linq.Dynamic.Core;

namespace WelbeRia.PowerSyncPro.Web.Views.Shared.Components.RadioOptions
{
    public class RadioOptionsViewComponent : PowerSyncProViewComponent
    {
        public IViewComponentResult Invoke(
            string name,
            (string text, string value)[] items = null,
            Type enumType = null,
            string selectedValue = null,
            bool isRequired = false,
            bool isView = false,
            string label = "",
            bool isVertical = false,
            bool isDoubleSize = false,
            string extraInputAttributes = ""
        )
        {
            // An enum type takes precedence, so any items passed along with it are discarded.
            if (enumType != null)
            {
                // A member named Red with value 2 yields the pair ("Red", "2").
                items = enumType
                    .GetEnumValues()
                    .AsQueryable()
                    .AsDynamicEnumerable()
                    .Select(x => (((Enum)x).ToString(), ((int)x).ToString()))
                    .ToArray();
            }
            else if (items == null)
            {
                // Substituting an empty array keeps the Select below from running on null.
                items = Array.Empty<(string, string)>();
            }

            // In view mode the group is never marked required, whatever isRequired says.
            var viewModel = new RadioOptionsViewModel
            {
                IsRequired = isRequired && !isView,
                Name = name,
                Label = label,
                SelectedValue = selectedValue,
                IsView = isView,
                RadioOptions = items
                    .Select(item => new RadioOptionViewModel
                    {
                        Text = item.text,
                        Value = item.value,
                    }).ToList(),
                IsVertical = isVertical,
                IsDoubleSize = isDoubleSize,
                ExtraInputAttributes = extraInputAttributes
            };

            return View(viewModel);
        }
    }
}
