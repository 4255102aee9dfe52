using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;

namespace RelayServicesHost.Pages.Call_Control
{
    /// <summary>
    /// Component to use the DropCallWithExtension() API
    /// </summary>
    public partial class DropCallWithExtension : ComponentBase
    {
        #region Properties and member variables

        /// <summary>
        /// Injected CallControl object
        /// </summary>
        [Inject] IApiMethods _apiMethods { get; set; }

        /// <summary>
        /// Injected ILicensing object
        /// </summary>
        [Inject] ILicensing _licensing { get; set; }

        /// <summary>
        /// Local member representing the associated callid in 3CXTas
        /// </summary>
        private int callId = 0;

        /// <summary>
        /// Local member to hold the api ext to drop
        /// </summary>
        private string ext = string.Empty;

        /// <summary>
        /// Local boolean marker to display license error message
        /// </summary>
        private bool showLicenseError = false;

        #endregion

        /// <summary>
        /// Method to perform the DropCallWithExtension API
        /// </summary>
        private void PerformDropCallWithExtension()
        {
            // first, check the license
            if (_licensing.BadLicenseKey)
                showLicenseError = true;
            else
                _apiMethods.DropCallWithExtension(ext);
        }
    }
}
