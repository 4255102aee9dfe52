/*
 * Blazor page at /License that shows the current licence details and lets the user register a
 * licence key. On initialization the form is filled from the injected settings, and the stored
 * auth key is decrypted by ProcessAuthKey, which sets the display fields that the info rows render
 * as coloured pills. Submitting a valid form saves the entered fields to the settings file and to
 * the in-memory options, then builds a request with machine identifiers. That request is
 * encrypted, Base64Url-encoded and posted through RestClient, and the encrypted reply goes back
 * through ProcessAuthKey. The reg_state field drives a status popup, and the display fields are
 * shared between ProcessAuthKey and the hand-built render tree.
 */
using Microsoft.AspNetCore.Components;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq.Expressions;
using System.Threading.Tasks;
using LanvoLix.Licensing;
using LanvoLix.Common.Utils;
using Microsoft.AspNetCore.Http;
using RelayServicesHost.Data;
using Microsoft.IdentityModel.Tokens;
using RelayServices.Utilities;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
namespace RelayServicesHost.Pages
{
    [Layout(typeof(RelayServicesHost.Shared.MainLayout))]
    [Route("/License")]
    public class License : ComponentBase
    {
        /// <summary>
        /// Form model bound by the EditForm and by each InputText row. ReadSettings fills it, and
        /// both Update methods and PrepareLicenseRegisterRequest read from it.
        /// </summary>
        protected LicenseModel licenseModel = new LicenseModel();

        int sc = 32;
        /// <summary>
        /// Popup state: 0 hides the popup, 1 is registering, 2 is success and 3 is failure.
        /// BuildRenderTree maps 1 to 3 to header colours, and the popup's close link sets it back
        /// to 0.
        /// </summary>
        int reg_state = 0;
        /// <summary>
        /// Heading text shown in the popup body above the error text.
        /// </summary>
        string? reg_text = string.Empty;

        /// <summary>
        /// These fields, down to expire, hold the text of the info rows. ProcessAuthKey writes them
        /// only in its success branch, so a rejected key leaves the previous values on screen.
        /// </summary>
        string? key = string.Empty;
        string? licenses = string.Empty;
        string? vtProduct = string.Empty;
        int vtSc = 0;
        string? vtScString = string.Empty;
        string? activation = string.Empty;
        string? tcxProduct = string.Empty;
        int tcxSc = 0;
        string? tcxScString = string.Empty;
        string? expire = string.Empty;
        /// <summary>
        /// CSS class names for the expiration pill and the PBX product pill, recomputed by
        /// ProcessAuthKey on each successful decode.
        /// </summary>
        string expireColor = "bgColorGreen";
        string pillColor = "bgColorGreen";
        /// <summary>
        /// Emitted into the style block on every render. It keeps this initial value until
        /// reg_state is first nonzero, and after that it holds the last popup colour chosen.
        /// </summary>
        string popupColor = "bgColorBlue";
        /// <summary>
        /// Error text from ProcessAuthKey, shown under reg_text in the popup; an empty value means
        /// the last decode succeeded.
        /// </summary>
        string? errors = string.Empty;

        [Inject] private ILicensing _licensing { get; set; }
        [Inject] private Microsoft.Extensions.Logging.ILogger<License> _log { get; set; }
        [Inject] private IConfiguration _configuration { get; set; }
        [Inject] private IOptions<MySettings> _mySettings { get; set; }
        [Inject] private IHelpers _helpers { get; set; }

        #region <<< HANDLERS >>>
        /// <summary>
        /// Get the last license key that was used.
        /// Read the 3CX sc (simcalls) 
        /// Process the license key.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // Clears any error text left from an earlier visit before the stored key is decoded.
            errors = String.Empty;
            try
            {
                // Fills the form from settings so the fields show the last registered customer
                // details.
                await ReadSettings();
                string? authKey = _mySettings.Value.AuthKey;
                // The returned error string is discarded here. A missing, empty or undecryptable
                // stored key therefore only leaves the info rows blank and shows no popup.
                _ = ProcessAuthKey(authKey);
            }
            catch (Exception ex)
            {
                // Only the message is logged; the page still renders with whatever fields were
                // set.
                _log.LogError(ex.Message, Array.Empty<object>());
            }
        }
        /// <summary>
        /// The is where we do the job.
        /// Encrypt, register, authenticate, and decrypt the license key.
        /// </summary>
        private async Task HandleValidSubmit()
        {
            try
            {
                // Sets the registering state and renders it at once, so the popup with the
                // dodgerblue header appears before any work starts.
                reg_state = 1;
                reg_text = "Registering...";
                errors = "";
                StateHasChanged();
                // SubmitLicenseKey is async void, so this call returns at its first await, the
                // REST call. The next StateHasChanged renders while the request is in flight, and
                // later updates are rendered by SubmitLicenseKey's own calls. Exceptions after
                // that await are caught inside it, not by this try.
                SubmitLicenseKey();
                StateHasChanged();
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message, Array.Empty<object>());
            }
        }
        #endregion

        /// <summary>
        /// Builds the registration request from the form model and from this machine's identifiers.
        /// </summary>
        public LicenseRegisterRequest PrepareLicenseRegisterRequest()
        {
            // Kept as the return value if any step below throws, so a failure yields an empty
            // request instead of an exception.
            LicenseRegisterRequest request = new LicenseRegisterRequest();
            try
            {
                string? version3cx = _licensing.Get3cxVersion();
                if (string.IsNullOrWhiteSpace(version3cx))
                    version3cx = "16.0";
                // Simultaneous-call count reported by the licensing service; it is sent as a
                // string in PBXSimCalls.
                int simCalls = _licensing!.Get3cxSimultaneousCalls();
                // If this returns null, reading MacAddress below throws, the catch logs it, and
                // the blank request is returned.
                LocalNicProperties? localNicProperties = LanvoLixLicenseManager.GetLocalNicProperties();
                // Product and version fields are fixed literals. Only the call count and the CPU,
                // disk, MAC, PC name and IP values come from the running machine.
                request = new LicenseRegisterRequest
                {
                    Key = licenseModel.Key,
                    CustomerName = licenseModel.CustName,
                    ContactName = licenseModel.ContactName,
                    Address1 = licenseModel.Address1,
                    Address2 = licenseModel.Address2,
                    Address3 = licenseModel.Address3,
                    City = licenseModel.City,
                    State = licenseModel.State,
                    Zip = licenseModel.ZipCode,
                    Country = licenseModel.Country,
                    Phone = licenseModel.Phone,
                    Email = licenseModel.Email,
                    Reseller = licenseModel.Reseller,
                    VTProduct = "3CXRELAYCV16",
                    VTVersion = "V16",
                    PBXVersion = "16.0",
                    PBXProduct = "3CX",
                    PBXSimCalls = simCalls.ToString(),
                    CPU = LanvoLixLicenseManager.GetCPU(),
                    HD = LanvoLixLicenseManager.GetHardDisk(),
                    MAC = localNicProperties.MacAddress,
                    PC = LanvoLixLicenseManager.GetPCName(),
                    IP = localNicProperties.IpAddress,
                };
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message, Array.Empty<object>());
            }
            return request;
        }

        private async void SubmitLicenseKey()
        {
            try
            {
                // Times the whole save, request and decode sequence so that a very fast reply can
                // be padded below.
                Stopwatch stopWatch = new Stopwatch();
                stopWatch.Start();

                // Both saves run before the request, so the entered details persist even when
                // registration fails. The AuthKey is stored only on success further down.
                UpdateLicenseInAppsttings();
                UpdateLicenseInMySettings();

                LicenseRegisterRequest request = this.PrepareLicenseRegisterRequest();
                // Encrypts the request with a fixed key string, then Base64Url-encodes it so the
                // result has no characters that need escaping in a URL.
                string encryptedRequest = LanvoLixLicenseManager.EncryptLicenseRequest(request, "<license-request-key>");
                string urlEncodedEncryptedLicenseRequest = Base64UrlEncoder.Encode(encryptedRequest);

                // Init runs before every registration call, on each submit.
                RestClient.Init();
                string? receivedEncryptedReponse = await RestClient.RegisterLicense(urlEncodedEncryptedLicenseRequest);

                // Same decode path as page load. An empty result means the reply decrypted without
                // error, and the display fields now show the new licence.
                errors = ProcessAuthKey(receivedEncryptedReponse);

                stopWatch.Stop();
                // Elapsed.Seconds is the whole-seconds component. When it is 0, a 1.5 second wait
                // keeps the registering popup visible instead of switching straight to the result.
                if (stopWatch.Elapsed.Seconds < 1)
                    await Task.Delay(1500);

                if (string.IsNullOrEmpty(errors))
                {
                    // Stores the encrypted reply as AuthKey in the file and in the in-memory
                    // options, so the next OnInitializedAsync decodes this licence.
                    _helpers.UpdateAppSettings("Licensing", "AuthKey", receivedEncryptedReponse, "appsettings.json");
                    _mySettings.Value.AuthKey = receivedEncryptedReponse;
                    // Marks the licence as good for other users of the licensing service.
                    _licensing!.BadLicenseKey = false;

                    reg_state = 2;
                    reg_text = "Success";
                    StateHasChanged();
                    // The success popup stays for 2.5 seconds and is then hidden. The failure
                    // popup below stays until the user closes it.
                    await Task.Delay(2500);
                    reg_state = 0;
                    StateHasChanged();
                }
                else
                {
                    // A failed decode or server error flags the licence as bad, and the stored
                    // AuthKey is left unchanged.
                    _licensing!.BadLicenseKey = true;

                    reg_state = 3;
                    reg_text = "Registration Failed";
                    StateHasChanged();
                    _log.LogError(errors, Array.Empty<object>());
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message, Array.Empty<object>());
            }
        }


        /// <summary>
        /// Decrypts an encrypted licence response and fills the display fields. It returns an empty
        /// string on success, otherwise an error message. Blank input returns "Empty license
        /// result" and changes nothing. A server Err is returned as is, and any exception is logged
        /// in full and its message returned.
        /// </summary>
        string? ProcessAuthKey(string? receivedEncryptedReponse)
        {
            string errorString = string.Empty;
            string? TcxVersion = string.Empty;

            try
            {
                if (string.IsNullOrWhiteSpace(receivedEncryptedReponse))
                    return ("Empty license result");
                LicenseRegisterResponse setupKeyRequest = LanvoLixLicenseManager.DecryptLicenseResponse(receivedEncryptedReponse!);
                if (string.IsNullOrWhiteSpace(setupKeyRequest.Err))
                {
                    key = setupKeyRequest.Key;

                    // VTVersion is read as a leading letter then a number, so "V16" becomes "16"
                    // and then 16, shown as "Relay V16". A null or non-numeric value throws and
                    // ends in the catch.
                    double vt = Convert.ToDouble(setupKeyRequest.VTVersion!.Substring(1));
                    vtProduct = $"Relay V{vt}";
                    // A count of 0 or less shows no " - N SC" suffix.
                    vtSc = setupKeyRequest.PBXSimCalls.ParseInt32();
                    if (vtSc > 0)
                        vtScString = $" - {vtSc} SC";
                    else
                        vtScString = String.Empty;
                    // Version of the installed PBX. If it is empty, the method stops with an error
                    // after the key and licence product fields have already been set.
                    TcxVersion = _licensing.Get3cxVersion();
                    if (string.IsNullOrEmpty(TcxVersion))
                    {
                        _log.LogError($"ProcessAuthKey Get3cxVersion is null");
                        errorString = "Could not Get 3CX Version";
                        return errorString;
                    }
                    // Takes the major version before the first dot, so "16.0.5" gives "16" and
                    // then 16. A version with no dot makes IndexOf return -1, Substring throws,
                    // and the message is returned.
                    double tc = Convert.ToDouble(TcxVersion!.Substring(0, TcxVersion.IndexOf(".")));
                    tcxProduct = $"{setupKeyRequest.PBXProduct} V{tc}";
                    tcxSc = _licensing.Get3cxSimultaneousCalls();
                    if (tcxSc > 0)
                        tcxScString = $" - {tcxSc} SC";
                    else
                        tcxScString = String.Empty;
                    // Licence count is shown exactly as received, without parsing.
                    licenses = setupKeyRequest.LicQTY;
                    // Dates are parsed with DateTime.Parse and reformatted as yyyy-MM-dd. A
                    // missing or unparsable date throws and ends in the catch, leaving the later
                    // fields unchanged.
                    activation = DateTime.Parse(setupKeyRequest.LicAct!).ToString("yyyy-MM-dd");
                    expire = DateTime.Parse(setupKeyRequest.LicExp!).ToString("yyyy-MM-dd");
                    // The expiry pill turns red once the current local time is past the expiry
                    // date.
                    if (DateTime.Now > DateTime.Parse(setupKeyRequest.LicExp!))
                        expireColor = "bgColorRed";
                    else
                        expireColor = "bgColorGreen";
                    // The PBX pill turns red when the licence allows fewer simultaneous calls than
                    // the PBX reports, or when the major versions differ. For example, 8 licensed
                    // against 16 reported gives red, and 16 against 16 on V16 gives green.
                    if ((vtSc < tcxSc) || (vt != tc)) pillColor = "bgColorRed";
                    else
                        pillColor = "bgColorGreen";
                }
                else
                {
                    // Server-side error text is passed back unchanged, and the display fields keep
                    // their previous values.
                    errorString = setupKeyRequest.Err;
                }

            }
            catch (Exception e)
            {
                _log.LogError("ProcessAuthKey: " + e.ToString(), Array.Empty<object>());
                // Only the message reaches the popup; the full exception text goes to the log
                // above.
                errorString = e.Message;
            }
            return errorString;
        }

        /// <summary>
        /// Copies the trimmed form fields into the in-memory options. A null field throws at Trim,
        /// so the fields before it are already copied and the rest are skipped; the error is only
        /// logged.
        /// </summary>
        public void UpdateLicenseInMySettings()
        {
            try
            {
                _mySettings.Value.Key = licenseModel.Key.Trim();
                _mySettings.Value.CustomerName = licenseModel.CustName.Trim();
                _mySettings.Value.ContactName = licenseModel.ContactName.Trim();
                _mySettings.Value.Address1 = licenseModel.Address1.Trim();
                _mySettings.Value.Address2 = licenseModel.Address2.Trim();
                _mySettings.Value.Address3 = licenseModel.Address3.Trim();
                _mySettings.Value.City = licenseModel.City.Trim();
                _mySettings.Value.State = licenseModel.State.Trim();
                _mySettings.Value.ZipCode = licenseModel.ZipCode.Trim();
                _mySettings.Value.Country = licenseModel.Country.Trim();
                _mySettings.Value.Phone = licenseModel.Phone.Trim();
                _mySettings.Value.Email = licenseModel.Email.Trim();
                _mySettings.Value.Reseller = licenseModel.Reseller.Trim();
            }
            catch (Exception e)
            {
                _log.LogError(e.Message, Array.Empty<object>());
            }
        }

        /// <summary>
        /// Rewrites the settings file at AppSettingsPath with the trimmed form fields under its
        /// "Licensing" object. A missing section or a null form field throws before the write, so
        /// the file is left unchanged. On success the whole file is re-serialized with indentation.
        /// </summary>
        public void UpdateLicenseInAppsttings()
        {
            try
            {
                var json = File.ReadAllText(_mySettings.Value.AppSettingsPath);
                // Deserializing without a type gives a dynamic JSON object, so the indexer
                // assignments below are bound at run time.
                dynamic? jsonObj = JsonConvert.DeserializeObject(json!);

                jsonObj!["Licensing"]["Key"] = licenseModel.Key.Trim();
                jsonObj!["Licensing"]["CustomerName"] = licenseModel.CustName.Trim();
                jsonObj!["Licensing"]["ContactName"] = licenseModel.ContactName.Trim();
                jsonObj!["Licensing"]["Address1"] = licenseModel.Address1.Trim();
                jsonObj!["Licensing"]["Address2"] = licenseModel.Address2.Trim();
                jsonObj!["Licensing"]["Address3"] = licenseModel.Address3.Trim();
                jsonObj!["Licensing"]["City"] = licenseModel.City.Trim();
                jsonObj!["Licensing"]["State"] = licenseModel.State.Trim();
                jsonObj!["Licensing"]["ZipCode"] = licenseModel.ZipCode.Trim();
                jsonObj!["Licensing"]["Country"] = licenseModel.Country.Trim();
                jsonObj!["Licensing"]["Phone"] = licenseModel.Phone.Trim();
                jsonObj!["Licensing"]["Email"] = licenseModel.Email.Trim();
                jsonObj!["Licensing"]["Reseller"] = licenseModel.Reseller.Trim();
                string? resultString = JsonConvert.SerializeObject(jsonObj, Formatting.Indented);
                File.WriteAllText(_mySettings.Value.AppSettingsPath, resultString);
            }
            catch (Exception e)
            {
                _log.LogError(e.Message, Array.Empty<object>());
            }
        }

        /// <summary>
        /// Copies the in-memory options into the form model. The ! operators only silence
        /// nullability warnings, so null settings stay null in the model.
        /// </summary>
        public async Task ReadSettings()
        {
            try
            {
                licenseModel.Key = _mySettings.Value.Key;
                licenseModel.CustName = _mySettings.Value.CustomerName!;
                licenseModel.ContactName = _mySettings.Value.ContactName!;
                licenseModel.Address1 = _mySettings.Value.Address1!;
                licenseModel.Address2 = _mySettings.Value.Address2!;
                licenseModel.Address3 = _mySettings.Value.Address3!;
                licenseModel.City = _mySettings.Value.City!;
                licenseModel.State = _mySettings.Value.State!;
                licenseModel.ZipCode = _mySettings.Value.ZipCode!;
                licenseModel.Country = _mySettings.Value.Country!;
                licenseModel.Phone = _mySettings.Value.Phone!;
                licenseModel.Email = _mySettings.Value.Email!;
                licenseModel.Reseller = _mySettings.Value.Reseller!;
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message, Array.Empty<object>());
            }
        }

        #region <<< LAYOUT >>>
        /// <summary>
        /// Builds the page by hand with sequence numbers: an optional popup, the license
        /// information card, the register card, then a style block. Sequence numbers inside the
        /// helper methods restart at 0 for each helper call.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The popup exists only while reg_state is nonzero. popupColor is chosen here, before
            // the style block at the end reads it for the header background.
            if (reg_state != 0)
            {
                switch (reg_state)
                {
                    case 1:
                        popupColor = "dodgerblue";
                        break;
                    case 2:
                        popupColor = "green";
                        break;
                    case 3:
                        popupColor = "red";
                        break;
                }
                builder.OpenComponent<DevExpress.Blazor.DxPopup>(0);
                // Header and body are passed as render fragments, so they read reg_state, reg_text
                // and errors at the moment the popup renders.
                builder.AddAttribute(1, "HeaderTemplate", (RenderFragment)RenderPopupHeader);
                builder.AddAttribute(2, "ChildContent", (RenderFragment)RenderPopupBody);
                builder.CloseComponent();
            }

            builder.AddMarkupContent(3, "<div class=\"content-header\">\r\n    <h3>License</h3>\r\n</div>\r\n");
            builder.AddMarkupContent(4, "<div id=\"spacerDiv\">&nbsp;</div>\r\n");

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "card");
            builder.AddMarkupContent(7, "<div class=\"card-header card\"> License Information </div>");
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "card-body");
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "table-responsive-sm");
            builder.OpenElement(12, "table");
            builder.AddAttribute(13, "class", "table-borderless");
            builder.AddAttribute(14, "width", "100%");
            builder.OpenElement(15, "tbody");
            // Each row pairs a left caption and pill with a right caption and pill. The first two
            // rows are always green; the third row uses the computed PBX and expiry colours.
            RenderInfoRow(builder, "License Key:", "bgColorGreen", key, null, "Licenses:", "bgColorGreen", licenses);
            RenderInfoRow(builder, "LanvoLix Product: ", "bgColorGreen", vtProduct, vtScString, "Activation: ", "bgColorGreen", activation);
            RenderInfoRow(builder, "3CX Product:", pillColor, tcxProduct, tcxScString, "Expiration:", expireColor, expire);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(16, "<div id=\"spacerDiv\">&nbsp;</div>\r\n");

            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "card");
            builder.AddMarkupContent(19, "<div class=\"card-header card\"> Register </div>");
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "card-body");
            builder.OpenComponent<EditForm>(22);
            builder.AddAttribute(23, "Model", (object)licenseModel);
            // HandleValidSubmit runs only after the DataAnnotationsValidator in the form finds no
            // errors.
            builder.AddAttribute(24, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
            // The EditContext argument is ignored; the form body always comes from
            // RenderRegisterForm.
            builder.AddAttribute(25, "ChildContent", (RenderFragment<EditContext>)(context => RenderRegisterForm));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(26, "style");
            builder.AddMarkupContent(27, "\r\n    table, tr, td {\r\n        padding: 0 5px 0 5px !important;\r\n        white-space: nowrap;\r\n    }\r\n\r\n    .required {\r\n        color: red;\r\n    }\r\n\r\n    .modal-header {\r\n        background-color: ");
            // Inserts the current popup colour as the .modal-header background, which colours the
            // popup header built in RenderPopupHeader.
            builder.AddContent(28, popupColor);
            builder.AddMarkupContent(29, ";\r\n        padding: 5px 0 5px 10px;\r\n        border: 0;\r\n    }\r\n");
            builder.CloseElement();
        }

        /// <summary>
        /// Popup header with an info icon in the state colour and a close link.
        /// </summary>
        private void RenderPopupHeader(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "custom-header modal-header");
            builder.OpenElement(2, "span");
            builder.AddAttribute(3, "class", "oi oi-info circle");
            builder.AddAttribute(4, "style", "color:" + popupColor + "; font-size: 15px;");
            builder.CloseElement();
            builder.AddMarkupContent(5, "\r\n                &nbsp;&nbsp;&nbsp;License\r\n                ");
            builder.OpenElement(6, "a");
            builder.AddAttribute(7, "class", "close-button oi oi-x text-white");
            builder.AddAttribute(8, "href", "javascript:;");
            builder.AddAttribute(9, "aria-hidden", "true");
            builder.AddAttribute(10, "role", "button");
            builder.AddAttribute(11, "aria-label", "Close popup");
            // Clicking the link sets reg_state to 0; the EventCallback re-renders the page, which
            // removes the popup.
            builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => reg_state = 0));
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Popup body: the reg_text paragraph followed by the raw errors text, which is empty on
        /// success.
        /// </summary>
        private void RenderPopupBody(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "p");
            builder.AddContent(1, reg_text);
            builder.CloseElement();
            builder.AddContent(2, errors);
        }

        /// <summary>
        /// Writes one table row of five cells: left caption, left pill with value and optional
        /// suffix, a spacer cell, right caption, and right pill. A null leftSuffix adds nothing
        /// after the value.
        /// </summary>
        private void RenderInfoRow(RenderTreeBuilder builder, string leftCaption, string leftColor, string? leftText, string? leftSuffix,
                                   string rightCaption, string rightColor, string? rightText)
        {
            builder.OpenElement(0, "tr");
            builder.AddAttribute(1, "style", "padding:10px !important;");

            builder.OpenElement(2, "td");
            builder.AddAttribute(3, "class", "w-auto");
            builder.OpenElement(4, "label");
            builder.AddContent(5, leftCaption);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(6, "td");
            builder.AddAttribute(7, "width", "100%");
            builder.OpenElement(8, "label");
            builder.AddAttribute(9, "class", "pill " + leftColor);
            builder.AddContent(10, leftText);
            if (leftSuffix != null)
                builder.AddContent(11, leftSuffix);
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(12, "<td class=\"w-auto\">&nbsp;</td>");

            builder.OpenElement(13, "td");
            builder.AddAttribute(14, "class", "w-auto");
            builder.OpenElement(15, "label");
            builder.AddContent(16, rightCaption);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(17, "td");
            builder.AddAttribute(18, "class", "w-auto");
            builder.OpenElement(19, "label");
            builder.AddAttribute(20, "class", "pill " + rightColor);
            builder.AddContent(21, rightText);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Form body: the validator, one input row per model field, a submit button and a
        /// validation summary for the same model.
        /// </summary>
        private void RenderRegisterForm(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DataAnnotationsValidator>(0);
            builder.CloseComponent();

            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "table-responsive-sm");
            builder.OpenElement(3, "table");
            builder.AddAttribute(4, "class", "table-borderless");
            builder.AddAttribute(5, "width", "100%");
            builder.OpenElement(6, "tbody");
            // The last two arguments are wide and required. Only the key and customer name rows
            // are wide, and the three address rows marked false are the only optional ones besides
            // the two extra address lines.
            RenderInputRow(builder, "License Key: ", "Key", licenseModel.Key, value => licenseModel.Key = value, () => licenseModel.Key, true, true);
            RenderInputRow(builder, "Customer Name: ", "CustName", licenseModel.CustName, value => licenseModel.CustName = value, () => licenseModel.CustName, true, true);
            RenderInputRow(builder, "Contact Name: ", "ContactName", licenseModel.ContactName, value => licenseModel.ContactName = value, () => licenseModel.ContactName, false, true);
            RenderInputRow(builder, "Address 1: ", "Address1", licenseModel.Address1, value => licenseModel.Address1 = value, () => licenseModel.Address1, false, true);
            RenderInputRow(builder, "Address 2: ", "Address2", licenseModel.Address2, value => licenseModel.Address2 = value, () => licenseModel.Address2, false, false);
            RenderInputRow(builder, "Address 3: ", "Address3", licenseModel.Address3, value => licenseModel.Address3 = value, () => licenseModel.Address3, false, false);
            RenderInputRow(builder, "City: ", "City", licenseModel.City, value => licenseModel.City = value, () => licenseModel.City, false, true);
            RenderInputRow(builder, "State / Province: ", "State", licenseModel.State, value => licenseModel.State = value, () => licenseModel.State, false, true);
            RenderInputRow(builder, "Zip / Postal Code: ", "ZipCode", licenseModel.ZipCode, value => licenseModel.ZipCode = value, () => licenseModel.ZipCode, false, true);
            RenderInputRow(builder, "Country: ", "Country", licenseModel.Country, value => licenseModel.Country = value, () => licenseModel.Country, false, true);
            RenderInputRow(builder, "Phone: ", "Phone", licenseModel.Phone, value => licenseModel.Phone = value, () => licenseModel.Phone, false, true);
            RenderInputRow(builder, "Email: ", "Email", licenseModel.Email, value => licenseModel.Email = value, () => licenseModel.Email, false, true);
            RenderInputRow(builder, "Reseller: ", "Reseller", licenseModel.Reseller, value => licenseModel.Reseller = value, () => licenseModel.Reseller, false, true);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(7, "<div id=\"spacerDiv\">&nbsp;</div>\r\n");
            builder.AddMarkupContent(8, "<div style=\"float:right\" class=\"required\">* Required</div>\r\n");
            builder.AddMarkupContent(9, "<button class=\"btn btn-primary\" type=\"submit\">Register</button>\r\n");
            builder.AddMarkupContent(10, "<div id=\"spacerDiv\">&nbsp;</div>\r\n");

            builder.OpenComponent<ValidationSummary>(11);
            builder.AddAttribute(12, "Model", (object)licenseModel);
            builder.CloseComponent();
        }

        /// <summary>
        /// Writes a caption cell, an InputText cell and a marker cell. When wide is set, the
        /// caption cell gets w-auto and the input cell 100% width. When required is set, the marker
        /// cell shows a red asterisk.
        /// </summary>
        private void RenderInputRow(RenderTreeBuilder builder, string caption, string id, string value,
                                    Action<string> setValue, Expression<Func<string>> valueExpression, bool wide, bool required)
        {
            builder.OpenElement(0, "tr");
            builder.AddAttribute(1, "style", "padding:10px !important;");

            builder.OpenElement(2, "td");
            if (wide)
                builder.AddAttribute(3, "class", "w-auto");
            builder.OpenElement(4, "label");
            builder.AddContent(5, caption);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(6, "td");
            if (wide)
                builder.AddAttribute(7, "width", "100%");
            builder.OpenComponent<InputText>(8);
            builder.AddAttribute(9, "id", id);
            builder.AddAttribute(10, "class", "license");
            builder.AddAttribute(11, "Value", value);
            // ValueChanged invokes setValue, which writes the edited text back to the licenseModel
            // property.
            builder.AddAttribute(12, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
            // InputText needs ValueExpression to identify the bound model property for validation
            // messages.
            builder.AddAttribute(13, "ValueExpression", valueExpression);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(14, "td");
            if (required)
            {
                builder.AddAttribute(15, "class", wide ? "w-auto required" : "required");
                builder.AddContent(16, "*");
            }
            builder.CloseElement();

            builder.CloseElement();
        }
        #endregion
    }
}
