/*
 * Serves the runbook status report for the MigrationAgent area. Index renders the report page, and
 * DownloadCsv asks the report service for CSV text built from the bound request. It then encodes
 * that text as UTF-8 and returns it as a file download. Beyond the services injected through the
 * constructor, the controller keeps no state between requests.
 */
using Microsoft.AspNetCore.Mvc;
using WelbeRia.PowerSyncPro.Controllers;
using WelbeRia.PowerSyncPro.RunbookStatusReport;
using WelbeRia.PowerSyncPro.RunbookStatusReport.Dto;
using WelbeRia.PowerSyncPro.CustomRepositories;
using WelbeRia.PowerSyncPro.Web.Areas.MigrationAgent.Models;
using System;
using System.Threading.Tasks;
using Abp.Domain.Uow;
using Abp.Domain.Repositories;
using WelbeRia.PowerSyncPro.BatchManagement;

namespace WelbeRia.PowerSyncPro.Web.Areas.MigrationAgent.Controllers;

[Area("MigrationAgent")]
public class RunbookStatusReportController : PowerSyncProControllerBase
{
    private readonly IRunbookStatusReportService _runbookStatusReportService;
    private readonly IDirectoryRepository _directoryRepository;
    private readonly IRunbooksRepository _runbooksRepository;
    private readonly IRepository<Batch, Guid> _batchRepository;
    public RunbookStatusReportController(
        IRunbookStatusReportService runbookStatusReportService,
        IDirectoryRepository directoryRepository,
        IRunbooksRepository runbooksRepository,
        IRepository<Batch, Guid> batchRepository)
    {
        _runbookStatusReportService = runbookStatusReportService;
        _directoryRepository = directoryRepository;
        _runbooksRepository = runbooksRepository;
        _batchRepository = batchRepository;
    }

    public async Task<IActionResult> Index()
    {
        return View();
    }

    /// <summary>
    /// The report is read inside a unit of work that opens no transaction, so the service's queries
    /// run without transactional isolation.
    /// </summary>
    [UnitOfWork(isTransactional: false)]
    public async Task<IActionResult> DownloadCsv(GetRunbookStatusReportRequest request)
    {
        string csv = await _runbookStatusReportService.GetRunbookStatusReport(request);
        // Encoding.UTF8.GetBytes writes no byte-order mark, so the file holds only the encoded CSV
        // characters.
        var bytes = System.Text.Encoding.UTF8.GetBytes(csv);
        var contentType = "text/csv";
        var fileName = "PSP Runbook Status Report.csv";
        // Passing a file name makes the response an attachment, so the browser saves it as a file
        // rather than showing it inline.
        return File(bytes, contentType, fileName);
    }
}
