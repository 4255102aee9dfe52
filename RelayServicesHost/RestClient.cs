/*
 * Sends the encrypted license registration request to the license server over one static
 * HttpClient shared by all callers and returns the encrypted reply as a string. Init must run
 * before RegisterLicense so that the base address and JSON Accept header are set. Dispose releases
 * the shared client for every caller. A request that throws is answered with an encrypted response
 * carrying the exception message, so the caller decrypts success and failure the same way.
 */
using System;
using Newtonsoft.Json;
using System.Net.Http;
using System.Threading.Tasks;
using LanvoLix.Licensing;
using Microsoft.Extensions.Configuration;

namespace RelayServicesHost
{
    public class RestClient
    {
        public IConfiguration Configuration;

        public RestClient(IConfiguration configuration)
        {
            Configuration = configuration;
        }
        private static readonly Serilog.ILogger _Log = Serilog.Log.ForContext<RestClient>();
        /// <summary>
        /// Shared by every static method. BaseAddress is assigned only in Init, so the relative
        /// path in RegisterLicense resolves only after Init has run.
        /// </summary>
        static HttpClient restClient = new HttpClient();

        public static void Init()
        {
            try
            {
                var uri = @"http://keymanager.example:81/api/";

                restClient.BaseAddress = new Uri(uri);

                restClient.DefaultRequestHeaders.Accept.Clear();
                restClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

            }
            catch(Exception ex)
            {
                _Log.Error(ex.Message);
            }
        }

        public static void Dispose()
        {
            restClient.Dispose();
        }


        public static async Task<string> RegisterLicense(string urlEncodedEncryptedLicenseRequest)
        {
            string encryptedLicenseResponse = String.Empty;

            try
            {
                string rootpath = restClient.BaseAddress.ToString();

                string path = $"registerlicense/" + urlEncodedEncryptedLicenseRequest;

                var response = await restClient.GetAsync(path);

                if (response.IsSuccessStatusCode)
                {
                    string jsonResult = await response.Content.ReadAsStringAsync();
                    // The body is a JSON string literal, so deserializing it unwraps the encrypted
                    // text; a non-success status leaves the result empty.
                    encryptedLicenseResponse = JsonConvert.DeserializeObject<string>(jsonResult);
                }

            }
            catch (Exception ex)
            {
                _Log.Error(ex.Message);

                // use VT encryption to return the error message 
                var errorResponse = new LicenseRegisterResponse();
                errorResponse.Err = ex.Message;
                // The caller decrypts this like a server reply, and its Err then becomes the
                // registration failure text.
                encryptedLicenseResponse = LanvoLixLicenseManager.EncryptLicenseResponse(errorResponse, "LICENSE_ENCRYPTION_KEY");
            }

            return encryptedLicenseResponse;
        }
    }
}
