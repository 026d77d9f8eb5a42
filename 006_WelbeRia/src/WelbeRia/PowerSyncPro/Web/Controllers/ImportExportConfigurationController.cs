/*
 * Builds downloadable snapshots of the configuration, either as indented JSON or as an HTML
 * report. Both export actions fetch the configuration object from the export service, stamp it
 * with the view model's option string and the current local time, then encode the text as UTF-8
 * bytes for a file response. The HTML path first serializes the object to XML with XmlSerializer
 * and runs that XML through an XSLT stylesheet. Progress messages go to the notification context
 * before and after each stage.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Xsl;
using WelbeRia.PowerSyncPro.Controllers;
using WelbeRia.PowerSyncPro.ImportExportConfiguration;
using WelbeRia.PowerSyncPro.Web.Models.ImportExportConfiguration;
using Microsoft.AspNetCore.Mvc;
using Microsoft.FeatureManagement;

namespace WelbeRia.PowerSyncPro.Web.Controllers
{
    public class ImportExportConfigurationController : PowerSyncProControllerBase
    {
        private readonly IExportConfigurationService _exportConfigurationService;
        private readonly IImportExportNotificationContext _notificationContext;
        private readonly IFeatureManager _featureManager;
        /// <summary>
        /// Created with its defaults when the controller is built and never filled from the
        /// request, so Index and both exports use the same default options.
        /// </summary>
        private readonly ImportExportConfigViewModel importExportConfigViewModel = new();

        public ImportExportConfigurationController(IExportConfigurationService exportConfigurationService, IImportExportNotificationContext notificationContext, IFeatureManager featureManager)
        {
            _exportConfigurationService = exportConfigurationService;
            _notificationContext = notificationContext;
            _featureManager = featureManager;
        }

        public async Task<IActionResult> Index()
        {
            return View(importExportConfigViewModel);
        }

        /// <summary>
        /// Both flags go straight to the export service; the option and time stamps are set before
        /// serialization so they appear in the file.
        /// </summary>
        public async Task<IActionResult> ExportJSON(bool exportSecrets, bool exportBatchItems)
        {
            _notificationContext.PublishMessage("Exporting configuration..");
            var stuff = _exportConfigurationService.ExportConfiguration(exportSecrets, exportBatchItems);
            stuff.SetConfigurationOptions(importExportConfigViewModel.GetOptionsAsString());
            stuff.SetUploadDateTime(DateTime.Now);
            _notificationContext.PublishMessage("Configuration exported");
            
            _notificationContext.PublishMessage("Preparing JSON download..");
            //Convert file to JSON for download
            var options = new JsonSerializerOptions
            {
                WriteIndented = true
            };
            // Passing the runtime type rather than the static one keeps members declared on a
            // derived configuration type in the JSON.
            var jsonFile = JsonSerializer.Serialize(stuff, stuff.GetType(), options);
            var export = System.Text.Encoding.UTF8.GetBytes(jsonFile);
            var mimeType = "application/json";
            var filename = "Export.json";
            _notificationContext.PublishMessage("JSON Download ready");
            return File(export, mimeType, filename);
        }

        

        public async Task<IActionResult> ExportHTML()
        {
            _notificationContext.PublishMessage("Exporting configuration..");
            // Both flags are false here, so the HTML report never asks the service for secrets or
            // batch items.
            var stuff = _exportConfigurationService.ExportConfiguration(false, false);
            stuff.SetConfigurationOptions(importExportConfigViewModel.GetOptionsAsString());
            stuff.SetUploadDateTime(DateTime.Now);
            _notificationContext.PublishMessage("Configuration exported");

            _notificationContext.PublishMessage("Preparing HTML download..");
            // The XML from SerializeToXML is the stylesheet's input, and the stylesheet is loaded
            // from a relative file path on every request.
            var exportAppendix = TransformXML(SerializeToXML(stuff), @"wwwroot\view-resources\Views\ImportExportConfiguration\HtmlConfigTransform.xslt");
            var export = System.Text.Encoding.UTF8.GetBytes(exportAppendix);
            _notificationContext.PublishMessage("HTML Download ready");
            return File(export, "application/html", "Configuration.html");
        }
        
        /// <summary>
        /// XmlSerializer needs the runtime type to be public with a parameterless constructor, or
        /// creating the serializer throws.
        /// </summary>
        private string SerializeToXML(object obj)
        {
            XmlSerializer xs = new XmlSerializer(obj.GetType());
            using var xmlStream = new StringWriter();
            xs.Serialize(xmlStream, obj);
            return xmlStream.ToString();
        }
        
        /// <summary>
        /// Compiles the stylesheet anew on each call, then reads the XML string through an
        /// XmlReader and collects the transformed text in a StringWriter.
        /// </summary>
        private String TransformXML(String xmlToTransform, String filePathXSLT)
        {
            var transformer = new XslCompiledTransform();
            transformer.Load(filePathXSLT);
            var output = "";
            using var stream = new StringReader(xmlToTransform);
            using var reader = XmlReader.Create(stream);
            var writer = new StringWriter();
            using var xWriter = XmlWriter.Create(writer);
            transformer.Transform(reader,xWriter);
            output = writer.ToString();
            return output;
        }
    }
}
