/*
 * Holds the data for the complex function editor: the function being edited, a JSON string of
 * filters, and a separate read-only function DTO.
 */
namespace WelbeRia.PowerSyncPro.Web.Areas.Sync.Models.ComplexFunctions
{
    public class ComplexFunctionEditorViewModel
    {
        public ComplexFunctionEditorViewModel() { 
        }

        public WelbeRia.PowerSyncPro.ComplexFunctions.Dto.EditComplexFunctionDto ComplexFunction { get; set; }
        public string FiltersJson { get; set; }
        public WelbeRia.PowerSyncPro.ComplexFunctions.Dto.ComplexFunctionDto Function { get; set; }

        /// <summary>
        /// EditFunction is only another name for ComplexFunction, so reading or setting either one
        /// gives the same object.
        /// </summary>
        public WelbeRia.PowerSyncPro.ComplexFunctions.Dto.EditComplexFunctionDto EditFunction { get => ComplexFunction; set => ComplexFunction = value; }
    }
}
