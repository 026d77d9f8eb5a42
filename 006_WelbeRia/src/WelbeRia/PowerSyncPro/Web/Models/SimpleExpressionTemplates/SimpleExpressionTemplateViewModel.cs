/*
 * Carries the rewrite functions, match types and simple expressions for the template list view:
 * the edit model's lists without the template itself.
 */
using System.Collections.Generic;
using WelbeRia.PowerSyncPro.SimpleExpressions.Dto;

namespace WelbeRia.PowerSyncPro.Web.Models.SimpleExpressionTemplates
{
    public class SimpleExpressionTemplateViewModel
    {
        public IReadOnlyList<RewriteFunctionDto> RewriteFunctions { get; set; }

        public IReadOnlyList<MatchTypeDto> MatchTypes { get; set; }
        public IReadOnlyList<SimpleExpressionDto> SimpleExpressions { get; set; }
    }
}
