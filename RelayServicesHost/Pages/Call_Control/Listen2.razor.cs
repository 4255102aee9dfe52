using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using System;

namespace RelayServicesHost.Pages.Call_Control
{
    /// <summary>
    /// Component to use the Listen2() API
    /// </summary>
    public partial class Listen2 : ComponentBase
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
        private string callid = string.Empty;

        /// <summary>
        /// Local member to hold the api ext to listen
        /// </summary>
        private string ext = string.Empty;

        /// <summary>
        /// Local boolean marker to display license error message
        /// </summary>
        private bool showLicenseError = false;

        #endregion

        /// <summary>
        /// Method to perform the Listen2 API
        /// </summary>
        private void PerformListen2()
        {
            // first, check the license
            if (_licensing.BadLicenseKey)
                showLicenseError = true;
            // An empty or non-numeric call id makes no call.
            else if (int.TryParse(callid, out int id))
                _apiMethods.Listen2(id, ext);
        }
    }
}
