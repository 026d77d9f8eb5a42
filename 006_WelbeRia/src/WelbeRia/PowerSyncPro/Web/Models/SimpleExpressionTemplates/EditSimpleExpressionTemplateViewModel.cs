/*
 * Bundles the lookup lists and the template being edited for the simple expression template
 * editor; every property is plain storage and stays null until the caller assigns it.
 */
using System.Collections.Generic;
using WelbeRia.PowerSyncPro.SimpleExpressions.Dto;
using WelbeRia.PowerSyncPro.SyncProfileTemplates.Dto;

namespace WelbeRia.PowerSyncPro.Web.Models.SimpleExpressionTemplates
{
    public class EditSimpleExpressionTemplateViewModel
    {
        public IReadOnlyList<RewriteFunctionDto> RewriteFunctions { get; set; }

        public IReadOnlyList<MatchTypeDto> MatchTypes { get; set; }

        public SimpleExpressionTemplateDto SimpleExpressionTemplate { get; set; }
        public IReadOnlyList<SimpleExpressionDto> SimpleExpressions { get; set; }
    }
}
