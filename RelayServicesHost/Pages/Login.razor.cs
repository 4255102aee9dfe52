/*
 * Renders the login page, a form with an extension box and a password box, and checks the typed
 * pair against extension data from the injected IApiMethods. On valid submit Login1 calls
 * Login3CX, which uses GetMyExt to fetch the extension, confirm it is a sys admin and decode its
 * stored PIN, then compares that PIN with the typed password. Login3CX returns a display name on a
 * match or a status string otherwise, and Login1 turns status strings into the red message under
 * the form. On a match Login3CX fills the shared user field, which MethodToTriggerUrl then hands
 * to the custom authentication provider before navigating to /Index.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.ComponentModel.DataAnnotations;
using System.IO;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using RelayServicesHost.Shared;
using RelayServices.Data.TcxClones;
using Blazored.SessionStorage;
using Microsoft.Extensions.Primitives;
using System.Security.Cryptography;
using LanvoLix.Common.Utils;
using Microsoft.AspNetCore.Mvc.NewtonsoftJson;
using Newtonsoft.Json;
using DevExpress.Blazor;
using RelayServicesHost.Data;

namespace RelayServicesHost.Pages
{
    /// <summary>
    /// Serves both the site root and /Login, inside LoginLayout rather than the default layout.
    /// </summary>
    [Layout(typeof(LoginLayout))]
    [Route("/")]
    [Route("/Login")]
    public class Login : ComponentBase
    {
        /// <summary>
        /// Written by OnTextChangedPin and OnTextChangedExtension; the text boxes in the form bind
        /// to loginMode, not to these fields.
        /// </summary>
        public string _Pin;
        public string _Extension;
        /// <summary>
        /// Message shown in the red label under the form; Login1 sets it to an empty string on a
        /// match.
        /// </summary>
        public string _Result;
        /// <summary>
        /// Created in OnInitializedAsync; Login3CX sets UserId on a match, and MethodToTriggerUrl
        /// reads it, so Login3CX must run first.
        /// </summary>
        private RelayServicesHost.Data.User user;

        private const string LoginStyles = "<style>\r\n    body {\r\n        background-color: #f0f3f4;\r\n    }\r\n\r\n    .login-form {\r\n        width: 300px;\r\n        margin: 10% auto;\r\n    }\r\n\r\n        .login-form h2 {\r\n            font-size: 26px;\r\n            font-weight: bold;\r\n            margin: 30px 0;\r\n            text-align: center;\r\n        }\r\n\r\n        .login-form form {\r\n            color: #fff;\r\n            background: #405e9e;\r\n            background: radial-gradient(circle, #4d6ba9, #375595);\r\n            box-shadow: 0px 2px 2px rgba(0, 0, 0, 0.3);\r\n            padding: 25px;\r\n            margin-bottom: 15px;\r\n        }\r\n\r\n        .login-form .form-control {\r\n            border-color: #dfdfdf;\r\n            box-shadow: none !important;\r\n        }\r\n\r\n        .login-form .form-control, .login-form .btn {\r\n            min-height: 38px;\r\n        }\r\n\r\n        .login-form input[type=\"email\"] {\r\n            border-radius: 2px 2px 0 0;\r\n        }\r\n\r\n        .login-form input[type=\"password\"] {\r\n            border-radius: 0 0 2px 2px;\r\n            margin-top: -1px;\r\n        }\r\n\r\n        .login-form .btn, .login-form .btn:active {\r\n            font-size: 15px;\r\n            font-weight: bold;\r\n            border-radius: 2px;\r\n            background: #eeeeee !important;\r\n            color: #646464;\r\n            margin-bottom: 25px;\r\n        }\r\n\r\n            .login-form .btn:hover, .login-form .btn:focus {\r\n                background: #e4e4e4 !important;\r\n            }\r\n\r\n        .login-form a {\r\n            color: #405e9e;\r\n        }\r\n\r\n        .login-form form a {\r\n            color: #fff;\r\n        }\r\n</style>";

        /// <summary>
        /// Sequence numbers are fixed per source position so the renderer can diff frames between
        /// renders; keep them constant and unique when adding elements.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<link rel=\"stylesheet\" href=\"https://stackpath.bootstrapcdn.com/bootstrap/4.5.0/css/bootstrap.min.css\">\r\n<link rel=\"stylesheet\" href=\"https://maxcdn.bootstrapcdn.com/font-awesome/4.7.0/css/font-awesome.min.css\">\r\n");
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "login-form");
            builder.OpenComponent<EditForm>(3);
            builder.AddAttribute(4, "Model", loginMode);
            // The cast to Func<Task> picks the overload that ignores the EditContext argument, so
            // Login1 runs with no parameters once the form validates.
            builder.AddAttribute(5, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, (Func<Task>)Login1));
            builder.AddAttribute(6, "ChildContent", (RenderFragment<EditContext>)(context => form =>
            {
                form.AddMarkupContent(7, "<h2 class=\"text-center\">LanvoLix Relay</h2>");

                form.OpenElement(8, "div");
                form.AddAttribute(9, "class", "form-group");

                form.OpenComponent<DxTextBox>(10);
                form.AddAttribute(11, "BindValueMode", BindValueMode.OnInput);
                form.AddAttribute(12, "NullText", "Extension");
                form.AddAttribute(13, "required", "required");
                form.AddAttribute(14, "style", "margin-bottom: 3px;");
                // Text, TextChanged and TextExpression together form a two-way binding on
                // loginMode._Extension; TextExpression lets the EditForm identify the field for
                // validation.
                form.AddAttribute(15, "Text", loginMode._Extension);
                // OnInput mode on the first box pushes each keystroke into loginMode, not only on
                // blur.
                form.AddAttribute(16, "TextChanged", (Action<string>)(value => loginMode._Extension = value));
                form.AddAttribute(17, "TextExpression", (Expression<Func<string>>)(() => loginMode._Extension));
                form.CloseComponent();

                form.OpenComponent<DxTextBox>(18);
                form.AddAttribute(19, "NullText", "Password");
                // Masks the typed characters; the value still lands in loginMode._Pin as plain
                // text.
                form.AddAttribute(20, "Password", true);
                form.AddAttribute(21, "required", "required");
                form.AddAttribute(22, "Text", loginMode._Pin);
                form.AddAttribute(23, "TextChanged", (Action<string>)(value => loginMode._Pin = value));
                form.AddAttribute(24, "TextExpression", (Expression<Func<string>>)(() => loginMode._Pin));
                form.CloseComponent();

                form.CloseElement();

                form.AddMarkupContent(25, "<div class=\"form-group\">\r\n            <button type=\"submit\" class=\"btn btn-secondary btn-block\">Login</button>\r\n        </div>");

                form.OpenElement(26, "label");
                form.AddAttribute(27, "style", "color: red;");
                // Rendered on every pass, so a new _Result appears after Login1 returns and the
                // component re-renders.
                form.AddContent(28, _Result);
                form.AddContent(29, " ");
                form.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            // The page styles are appended after the form, scoped to the login-form class.
            builder.AddMarkupContent(30, LoginStyles);
        }

        [Inject]
        private NavigationManager NavigationManager { get; set; }

        [Inject]
        private IApiMethods _ApiMethods { get; set; }

        [Inject]
        private AuthenticationStateProvider AuthenticationStateProvider { get; set; }
     

        [Inject]
        private IUserService userService { get; set; }

   
        [Inject]
        private ISessionStorageService sessionStorage { get; set; }

        /// <summary>
        /// Injected services are already set when this runs; a fresh User is created per component
        /// instance.
        /// </summary>
        protected override  Task OnInitializedAsync()
        {
            user = new RelayServicesHost.Data.User();
            return base.OnInitializedAsync();
        }

        protected async Task<bool> ChkRemember(string page)
        {          
            return true;
        }


        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            try
            {
                await base.OnAfterRenderAsync(firstRender);
            }
            catch (Exception ex)
            {

               
            }
        }



        /// <summary>
        /// InvokeAsync queues StateHasChanged on the renderer's synchronization context, so the
        /// re-render happens even if the caller is off that context.
        /// </summary>
        private void OnTextChangedPin(string selectedItems)
        {
            _Pin = selectedItems;
            InvokeAsync(() => StateHasChanged());
        }

        private void OnTextChangedExtension(string selectedItems)
        {
            _Extension = selectedItems;
            InvokeAsync(() => StateHasChanged());
        }



        public class LoginModel
        {
            public string _Extension { get; set; }
            public string _Pin { get; set; }
        }

        /// <summary>
        /// One instance shared by the form bindings and Login1, so typed values survive re-renders
        /// until submit reads them.
        /// </summary>
        LoginModel loginMode = new LoginModel();


        /// <summary>
        /// Returns an Ext whose Error is null on success; when the extension is missing, not a sys
        /// admin, or any step throws, only Error is set and all other fields stay null.
        /// </summary>
        public Ext GetMyExt(string extNumber)
        {
            Ext ret = new Ext();
            // dynamic defers member lookup to run time, so a result lacking VMPIN or Number throws
            // here and lands in the catch below.
            dynamic login = null;
            try
            {
                // Runs the API call on the thread pool and blocks on Result until it finishes.
                login = Task.Run(() => _ApiMethods.GetExtensionByNumber(extNumber, 1)).Result;

                if (login == null)
                    ret.Error = "ExtensionNotFound";
                else
                {
                    string vmPin;
                    bool IsSysAdmin = Task.Run(() => _ApiMethods.IsSysAdmin(extNumber)).Result;
                    if (IsSysAdmin)
                    {
                        if (!string.IsNullOrWhiteSpace(login.VMPIN))
                        {
                            vmPin = login.VMPIN;
                            // Drops the last six characters before decoding; a stored value
                            // shorter than six throws ArgumentOutOfRangeException, which the catch
                            // turns into Error.
                            vmPin = vmPin.Substring(0, vmPin.Length - 6);
                            vmPin = SharedUtils.DeObfuscate(vmPin);

                            // If decoding yields blank, login.VMPIN keeps its original stored
                            // value, suffix included, and that is what gets compared with the
                            // password.
                            if (!string.IsNullOrWhiteSpace(vmPin))
                                login.VMPIN = vmPin;
                        }

                        ret.Number = login.Number;
                        ret.FirstName = login.FirstName;
                        ret.LastName = login.LastName;
                        ret.EmailAddress = login.EmailAddress;
                        ret.AuthID = login.AuthID;
                        ret.AuthPassword = login.AuthPassword;
                        ret.VMPIN = login.VMPIN;
                    }
                    else
                        ret.Error = "NOTSYSADMIN";
                }
            }
            catch (Exception ex)
            {
                // The exception text becomes Error, which Login3CX then maps to the generic
                // "Error" status.
                ret.Error = ex.Message;
            }
            return ret;
        }
        /// <summary>
        /// Carries either the extension's details or an Error string; Login3CX tests Error before
        /// it reads any other field.
        /// </summary>
        public class Ext
        {
            public string Number { get; set; }
            public string FirstName { get; set; }
            public string LastName { get; set; }
            public string EmailAddress { get; set; }
            public string AuthID { get; set; }
            public string AuthPassword { get; set; }
            public string VMPIN { get; set; }
            public string Error { get; set; }
        }

        /// <summary>
        /// Always returns true; the outcome is reported only through _Result. Example: an unknown
        /// extension makes GetMyExt set "ExtensionNotFound", which Login3CX reduces to "Error", so
        /// the user sees "Login Unsuccessful.".
        /// </summary>
        public async Task<bool> Login1()
        {
            var UserName = Login3CX(loginMode._Extension, loginMode._Pin);

            switch (UserName)
            {
                case "":
                    _Result = "Login Unsuccessful.";
                    break;
                case "TenantNotFound":
                    _Result = "Tenant Not Found.";
                    break;
                case "ExtensionNotFound":
                    _Result = "Extension Not Found.";
                    break;
                case "Error":
                    _Result = "Login Unsuccessful.";
                    break;
                case "Incorrect3CXVersion":
                    _Result = "Incorrect 3CX Version";
                    break;
                case "NOTSYSADMIN":
                    _Result = "Incorrect SysAdmin Details";
                    break;
                // Any other value is a display name from Login3CX, meaning the PIN matched and
                // user.UserId is already set.
                default:

                    _Result = "";
                    MethodToTriggerUrl();

                    break;
            }
            return await Task.FromResult(true);
        }

        /// <summary>
        /// Stores the extension, marks the user as signed in, then navigates; an exception at any
        /// step, including the cast when the registered provider is a different type, ends it
        /// without navigating.
        /// </summary>
        public async Task MethodToTriggerUrl()
        {
            try
            {
                await sessionStorage.SetItemAsync("Extension", loginMode._Extension.ToString());

                ((CustomAuthenticationStateProvider)AuthenticationStateProvider).MarkUserAsAuthenticated(user.UserId);

                // forceLoad false keeps client-side navigation, so the circuit and the
                // authentication state just set stay in place.
                NavigationManager.NavigateTo("/Index", false);    
            }
            catch (Exception ex)
            {

             
            }

          
        }





        /// <summary>
        /// Returns a trimmed display name on a match, "" on a wrong PIN, "NOTSYSADMIN", or "Error"
        /// for any other lookup failure.
        /// </summary>
        public string Login3CX(string ext, string password)
        {
            string ret = string.Empty;
            try
            {
                Ext theExtension = GetMyExt(ext);
                // An empty password never matches, not even an extension that has no PIN.
                bool ok = !string.IsNullOrEmpty(password) && theExtension.VMPIN == password;

                // Error is checked first, so a match computed above only counts when the lookup
                // itself succeeded.
                if (theExtension.Error != null)
                {
                    ret = "Error";
                    if (theExtension.Error == "NOTSYSADMIN") 
                        ret = "NOTSYSADMIN";
                }
                else
                {
                    if (!ok)
                        ret = "";
                    else
                    {
                        // UserId joins extension, first and last name with spaces, e.g. "101 Ann
                        // Lee".
                        user.UserId = loginMode._Extension + " " + theExtension.FirstName + " " + theExtension.LastName;
                        sessionStorage.SetItemAsync("userId", user.UserId);

                        ret = theExtension.FirstName + " " + theExtension.LastName;
                        // Example: FirstName "Ann" and LastName null give "Ann " which Trim makes
                        // "Ann"; both null give " ", which is whitespace and so becomes the
                        // placeholder.
                        if (string.IsNullOrWhiteSpace(ret))
                            ret = "[No Name Configured]";
                    }
                }

            }
            catch (Exception ex)
            {

              
            }

            // Trim also drops the trailing or leading space left when one name part is empty.
            return ret.Trim();
        }
    }
}
