/*
 * Batch item error codes: negatives for job-level and unknown failures, None at 0, and positives
 * for item faults.
 */
namespace WelbeRia.PowerSyncPro.Driver.Data.Export;

public enum BatchItemErrorCode
{
    ImportJobError = -1200,
    ManifestGenerationFailed = -1100,

    UnknownError = -1,
    None = 0,
    
    MissingHash = 50,
    
    DownloadLocationIsNull = 1000,

    FailedToUploadFileToTheImportContainer = 1050,

    FailedToDeleteFileOrFolder = 1300
}
