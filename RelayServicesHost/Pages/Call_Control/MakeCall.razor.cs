using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;

namespace RelayServicesHost.Pages.Call_Control
{
    /// <summary>
    /// Component to use the MakeCall() API
    /// </summary>
    public partial class MakeCall : ComponentBase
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
        /// Local member to hold the from api ext
        /// </summary>
        private string dn_from = string.Empty;

        /// <summary>
        /// Local member to hold the to api number
        /// </summary>
        private string number_to = string.Empty;

        /// <summary>
        /// Local boolean marker to display license error message
        /// </summary>
        private bool showLicenseError = false;

        #endregion

        /// <summary>
        /// Method to perform the MakeCall API
        /// </summary>
        private void PerformMakeCall()
        {
            // first, check the license
            if (_licensing.BadLicenseKey)
                showLicenseError = true;
            else
                _apiMethods.MakeCall(dn_from, number_to);
        }
    }
}
