namespace WelbeRia.PowerSyncPro.Web.Areas.Sync.Models.ComplexFunctions
{
    public class ComplexFunctionEditorViewModel
    {
        public ComplexFunctionEditorViewModel() { 
        }

        public WelbeRia.PowerSyncPro.ComplexFunctions.Dto.EditComplexFunctionDto ComplexFunction { get; set; }
        public string FiltersJson { get; set; }
    }
}
