/*
 * Holds the data for the complex functions list page. It carries the directories and function
 * types the view can show, the functions themselves, and optional values for expression name,
 * expression type and source and target directory. The nullable ints stay null until they are set.
 */
namespace WelbeRia.PowerSyncPro.Web.Areas.Sync.Models.ComplexFunctions
{
    public class ComplexFunctionsViewModel
    {
        public ComplexFunctionsViewModel() { }

        public IReadOnlyList<WelbeRia.PowerSyncPro.DirectoryConfig.Dto.DirectoryDto> Directories { get; set; }
        public IReadOnlyList<WelbeRia.PowerSyncPro.ComplexFunctions.Dto.ComplexFunctionTypeDto> ComplexFunctionTypes { get; set; }
        public string ExpressionName { get; set; }
        public int? ExpressionType { get; set; }
        public int? SourceDirectoryId { get; set; }

        public int? TargetDirectoryId { get; set; }
        public IReadOnlyList<WelbeRia.PowerSyncPro.ComplexFunctions.Dto.ComplexFunctionDto> Functions { get; set; }
    }
}
