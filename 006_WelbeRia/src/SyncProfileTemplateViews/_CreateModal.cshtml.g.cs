#pragma warning disable 1591
namespace SyncProfileTemplateViews
{
[global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3e2df772045db41152966ce5c830f855462f5ace70b0ff81d5def74f4df8bbfa", @"/Views/SyncProfileTemplates/_CreateModal.cshtml")]
[global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"b71b659cb541480970804e06a8ea7659f81bdd38d6e76d095507df394cc7253c", @"/Views/_ViewImports.cshtml")]
    #nullable restore
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdate]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/SyncProfileTemplates/_CreateModal.cshtml")]
    internal sealed partial class CreateModalPage : global::WelbeRia.PowerSyncPro.Web.Views.PowerSyncProRazorPage<WelbeRia.PowerSyncPro.Web.Models.SyncProfileTemplates.SyncProfileTemplatesViewModel>
    {
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("<div id=\"CreateBackupModal\" class=\"modal fade\" tabindex=\"-1\" role=\"dialog\" aria-labelledby=\"backupModalLabel\" aria-hidden=\"true\">\r\n    <div class=\"modal-dialog modal-lg\" role=\"document\">\r\n        <div class=\"modal-content\">\r\n            <div class=\"modal-header\">\r\n                <h5 class=\"modal-title\" id=\"createModalLabel\"></h5>\r\n                <button type=\"button\" class=\"btn-close\" data-bs-dismiss=\"modal\"");
            BeginWriteAttribute("aria-label", " aria-label=\"", 435, "\"", 463, 1);
#nullable restore
#line 8 "/Views/SyncProfileTemplates/_CreateModal.cshtml"
WriteAttributeValue("", 446, L("Cancel"), 446, 17, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(@"></button>
            </div>
<form method=""post"" autocomplete=""off"" id=""frmSyncProfileTemplate"" enctype=""multipart/form-data"">
            <div class=""modal-body"">
                        <input class=""form-control"" type=""hidden"" id=""id"" name=""id"" value=""""/>
                        <input class=""form-control"" type=""hidden"" id=""templateMode"" name=""templateMode"" value=""""/>
        <div class=""form-group row mb-1 d-none"">
            <label class=""col-md-4 col-form-label"" for=""resourceMappingSetCode"">");
#nullable restore
#line 15 "/Views/SyncProfileTemplates/_CreateModal.cshtml"
                                                                             Write(L("ResourceMappingSetCode"));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"*</label>
            <div class=""col-md-8 input-group"">
                <select class=""form-control"" id=""resourceMappingSetCode"" name=""resourceMappingSetCode"" required></select>
                <span class="""" data-resourceMappingSet-select2-id=""resourceMappingSetCodeLookup""></span>
            </div>
        </div>
        <div class=""form-group row mb-1"">
            <label class=""col-md-4 col-form-label"" for=""syncProfileTemplateCode"">");
#nullable restore
#line 21 "/Views/SyncProfileTemplates/_CreateModal.cshtml"
                                                                             Write(L("SyncProfileTemplateCode"));

#line default
#line hidden
#nullable disable
            WriteLiteral("*</label>\r\n            <div class=\"col-md-8\">\r\n                <input asp-for=\"SyncProfileTemplate.Code\" style=\"text-transform: uppercase;\" class=\"form-control\"");
            BeginWriteAttribute("placeholder", " placeholder=\"", 1409, "\"", 1448, 1);
#nullable restore
#line 23 "/Views/SyncProfileTemplates/_CreateModal.cshtml"
WriteAttributeValue("", 1422, L("SyncProfileTemplateCode"), 1422, 26, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" required data-parsley-required-message=\"");
#nullable restore
#line 23 "/Views/SyncProfileTemplates/_CreateModal.cshtml"
                                                                                                                                       Write(L("FieldIsRequired"));

#line default
#line hidden
#nullable disable
            WriteLiteral("\" maxlength=\"32\">\r\n            </div>\r\n        </div>\r\n    <div class=\"form-group row mb-1\">\r\n        <label class=\"col-md-4 col-form-label\" for=\"name\">");
#nullable restore
#line 27 "/Views/SyncProfileTemplates/_CreateModal.cshtml"
                                                       Write(L("Name"));

#line default
#line hidden
#nullable disable
            WriteLiteral("*</label>\r\n        <div class=\"col-md-8\">\r\n            <input asp-for=\"SyncProfileTemplate.Name\" class=\"form-control\" placeholder=");
#nullable restore
#line 29 "/Views/SyncProfileTemplates/_CreateModal.cshtml"
                                                                                   Write(L("Name"));

#line default
#line hidden
#nullable disable
            WriteLiteral(" required data-parsley-required-message=\"");
#nullable restore
#line 29 "/Views/SyncProfileTemplates/_CreateModal.cshtml"
                                                                                                                          Write(L("FieldIsRequired"));

#line default
#line hidden
#nullable disable
            WriteLiteral("\" maxlength=\"255\">\r\n        </div>\r\n    </div>\r\n        <div class=\"form-group row mb-1\">\r\n            <label class=\"col-md-4 col-form-label\" for=\"description\">");
#nullable restore
#line 33 "/Views/SyncProfileTemplates/_CreateModal.cshtml"
                                                                Write(L("Description"));

#line default
#line hidden
#nullable disable
            WriteLiteral("</label>\r\n            <div class=\"col-md-8\">\r\n                <textarea asp-for=\"SyncProfileTemplate.Description\" class=\"form-control\" placeholder=");
#nullable restore
#line 35 "/Views/SyncProfileTemplates/_CreateModal.cshtml"
                                                                                                          Write(L("Description"));

#line default
#line hidden
#nullable disable
            WriteLiteral(" data-parsley-trigger=\"focusout\" maxlength=\"255\"></textarea>\r\n            </div>\r\n        </div>\r\n        <div class=\"form-group row mb-1\">\r\n            <label class=\"col-md-4 col-form-label\" for=\"updateBranch\">");
#nullable restore
#line 38 "/Views/SyncProfileTemplates/_CreateModal.cshtml"
                                                                Write(L("UpdateBranchForOverwrittenTargetResource"));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"</label>
            <div class=""col-md-8 input-group"">
                <select class=""form-control"" id=""updateBranch"" name=""updateBranch""></select>
            </div>
        </div>
        <div class=""form-group row mb-1"">
            <label class=""col-md-4 col-form-label"" for=""autoCommit"">");
#nullable restore
#line 43 "/Views/SyncProfileTemplates/_CreateModal.cshtml"
                                                                Write(L("AutoCommit"));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"</label>
            <div class=""col-md-8 input-group"">
                <select class=""form-control"" id=""autoCommit"" name=""autoCommit""></select>
            </div>
        </div>
        <div class=""form-group row mb-1"">
            <label class=""col-md-4 col-form-label"" for=""disabled"">");
#nullable restore
#line 48 "/Views/SyncProfileTemplates/_CreateModal.cshtml"
                                                             Write(L("Enabled"));

#line default
#line hidden
#nullable disable
            WriteLiteral(" ?</label>\r\n            <div class=\"col-md-8\">\r\n                <label class=\"switch\">\r\n                    <input id=\"disabled\" name=\"disabled\" class=\"form-control\" data-plugin=\"switchery\" data-color=\"#1bb99a\" data-size=\"small\" type=\"checkbox\">\r\n                    <span class=\"slider round custom\"></span>\r\n                </label>\r\n            </div>\r\n        </div>\r\n    \r\n    <div class=\"form-group row mb-1\">\r\n        <label class=\"col-md-4 col-form-label\" for=\"team\">");
#nullable restore
#line 56 "/Views/SyncProfileTemplates/_CreateModal.cshtml"
                                                      Write(L("Team"));

#line default
#line hidden
#nullable disable
            WriteLiteral("</label>\r\n        <div class=\"col-md-8 input-group\">\r\n            <select class=\"form-control\" id=\"team\" name=\"team\"></select>\r\n        </div>\r\n    </div>\r\n            </div>\r\n            <div class=\"modal-footer\">\r\n                <button type=\"button\" class=\"btn btn-secondary\" data-bs-dismiss=\"modal\">");
#nullable restore
#line 61 "/Views/SyncProfileTemplates/_CreateModal.cshtml"
                                                                                   Write(L("Cancel"));

#line default
#line hidden
#nullable disable
            WriteLiteral("</button>\r\n                <button type=\"submit\" class=\"btn btn-primary\">");
#nullable restore
#line 62 "/Views/SyncProfileTemplates/_CreateModal.cshtml"
                                                          Write(L("Save"));

#line default
#line hidden
#nullable disable
            WriteLiteral("</button>\r\n            </div>\r\n</form>\r\n        </div>\r\n    </div>\r\n</div>\r\n");
            DefineSection("scripts", async() => {
                WriteLiteral("\r\n    <script");
                BeginWriteAttribute("src", " src=\"", 4246, "\"", 4284, 2);
                WriteAttributeValue("", 4252, "~/Views/SyncProfileTemplates/", 4252, 29, true);
#nullable restore
#line 65 "/Views/SyncProfileTemplates/_CreateModal.cshtml"
WriteAttributeValue("", 4281, Platform, 4281, 3, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral("></script>\r\n    <link rel=\"stylesheet\" type=\"text/css\" href=\"/resources/Common/stylesheets/select2/dist/css/select2.css\"></link>\r\n    <link rel=\"stylesheet\" type=\"text/css\" href=\"/resources/Common/stylesheets/select2-bootstrap/select2-bootstrap.css\"></link>\r\n");
            }
            );
        }
        #pragma warning restore 1998
    }
}
#pragma warning restore 1591
