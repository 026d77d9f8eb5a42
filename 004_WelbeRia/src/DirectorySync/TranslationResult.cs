/*
 * Carries translated receipts, a flag for keeping the header, and a report-level outcome.
 */
using System.Collections.Generic;

namespace DirectorySync
{
    public class TranslationResult
    {
        public List<SyncReceipt> TranslatedHeaders { get; set; }
        public bool ShouldKeepHeader { get; set; }
        public ReportLevel Result { get; set; }
    }
}
