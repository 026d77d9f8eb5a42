/*
 * Defines two view models for complex expression templates: one carries directory types, function
 * types and base functions as lookup lists, the other carries a template being edited with its
 * string identifier and a JSON filters string.
 */
using System.Collections.Generic;
using WelbeRia.PowerSyncPro.ComplexFunctions.Dto;
using WelbeRia.PowerSyncPro.DirectoryConfig.Dto;
using WelbeRia.PowerSyncPro.SyncProfileTemplates.Dto;

namespace WelbeRia.PowerSyncPro.Web.Models.ComplexExpressionTemplates
{
    public class ComplexExpressionTemplateViewModel
    {
        public ComplexExpressionTemplateViewModel()
        {
        }

        public IReadOnlyList<DirectoryTypeDto> DirectoryTypes { get; set; }

        public IReadOnlyList<ComplexFunctionTypeDto> ComplexFunctionTypes { get; set; }
        public IReadOnlyList<ComplexFunctionDto> BaseFunctions { get; set; }
    }


    public class EditComplexExpressionTemplateViewModel
    {
        public EditComplexExpressionTemplateViewModel()
        {

        }

        /// <summary>
        /// This property and FunctionDto have the same type but are separate properties, and
        /// nothing here links them, so each must be set on its own.
        /// </summary>
        public EditComplexExpressionTemplateDto ComplexExpressionTemplate { get; set; }
        public string FiltersJson { get; set; }
        public string Id { get; set; }

        public EditComplexExpressionTemplateDto FunctionDto { get; set; }
    }
}
