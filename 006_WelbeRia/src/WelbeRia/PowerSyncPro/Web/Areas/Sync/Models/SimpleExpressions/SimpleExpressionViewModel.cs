/*
 * Carries the lists a simple-expression listing view needs: rewrite functions, match types and the
 * expressions themselves, with no single expression held for editing.
 */
using System.Collections.Generic;
using WelbeRia.PowerSyncPro.SimpleExpressions.Dto;

namespace WelbeRia.PowerSyncPro.Web.Areas.Sync.Models.SimpleExpressions
{
    public class SimpleExpressionViewModel
    {
        public SimpleExpressionViewModel()
        {
        }

        public IReadOnlyList<RewriteFunctionDto> RewriteFunctions { get;  set; }
        public IReadOnlyList<MatchTypeDto> MatchTypes { get;  set; }
        public IReadOnlyList<SimpleExpressionDto> SimpleExpressions { get; set; }
    }
}
