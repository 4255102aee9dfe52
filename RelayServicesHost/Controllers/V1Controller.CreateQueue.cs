/*
 * Two endpoints create a queue and set its intro prompt, each taking a JSON object carried in the
 * route path. Both first check the license, read fields from the parsed JSON through dynamic
 * access, and decode the Base64 UTF-8 fields with _apiMethods. They then change TCX.Configuration
 * objects obtained through _tcxUtilities.ps and call Save. Any exception is logged and becomes
 * status 500.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;

namespace RelayServicesHost.Controllers
{
    public partial class V1Controller : ControllerBase
    {
        #region Queue Methods
        [ApiExplorerSettings(GroupName = "Queues")]
        [HttpPost("CreateQueue/{json}", Name = "CreateQueue")]
        public ActionResult<string> CreateQueue(string json)
        {
            TCX.Configuration.Queue q = null;
            try
            {
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
                dynamic jsonPayLoad = JObject.Parse(json);
                // A missing property returns plain text with status 200, not an error status.
                if (jsonPayLoad.queueName == null || jsonPayLoad.queueNumber == null) return Content("Please check the parameters you passed." + json + " actual paramters are  { 'queueName': '8000', 'queueNumber': '100' }  ");
                string queueName = jsonPayLoad.queueName;
                // Only the name arrives Base64-encoded; the number is used as sent.
                queueName = _apiMethods.DecodeBase64UTF8(queueName); 
                _log.LogDebug("queueName={queueName}",queueName);
                string queueNumber = jsonPayLoad.queueNumber;
                _log.LogDebug("queueNumber={queueNumber}", queueNumber);

                // A blank number lets the tenant assign one; otherwise a queue is created only
                // when no DN already holds that number.
                if (string.IsNullOrWhiteSpace(queueNumber))
                    q = _tcxUtilities.ps.GetTenant().CreateQueue();
                else
                {
                    TCX.Configuration.DN existingQueue = _tcxUtilities.ps.GetDNByNumber(queueNumber);
                    if (existingQueue == null)
                        q = _tcxUtilities.ps.GetTenant().CreateQueue(queueNumber);
                }
                if (queueName != "")
                    q.Name = queueName;
                // New queues get hold music from the prompts folder, a fixed ring timeout and
                // ring-all polling.
                q.OnHoldFile = Path.Combine(_apiMethods.GetPromptsPath(), "onhold.wav");
                q.RingTimeout = 30;
                q.PollingStrategy = TCX.Configuration.PollingStrategyType.RingAll;
                q.Save();
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
                return StatusCode(500);
            }
            // The number is returned because the tenant may have chosen it.
            return Ok(q.Number);
        }

        [ApiExplorerSettings(GroupName = "Queues")]
        [HttpPatch("SetQueueIntro/{json}", Name = "SetQueueIntro")]
        public ActionResult<bool> SetQueueIntro(string json)
        {
            bool successful = false;

            try
            {
                if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
                dynamic jsonPayLoad = JObject.Parse(json);
                if (jsonPayLoad.queueNumber == null || jsonPayLoad.audioFilePrompt == null) return Content("Please check the parameters you passed." + json);
                string queueNumber = jsonPayLoad.queueNumber;
                _log.LogDebug("queueNumber={queueNumber}",queueNumber);
                string introFile = jsonPayLoad.audioFilePrompt;
                introFile = _apiMethods.DecodeBase64UTF8(introFile);
                _log.LogDebug("audioFilePrompt={audioFilePrompt}",introFile);
                string promptsPath = _apiMethods.GetPromptsPath();
                string path = Path.Combine(promptsPath, introFile);
                // The trailing separator keeps a sibling folder such as "/prompts2" from passing
                // as inside "/prompts", and an empty prompts path falls back to the current
                // directory.
                string promptsRoot = Path.TrimEndingDirectorySeparator(Path.GetFullPath(string.IsNullOrEmpty(promptsPath) ? "." : promptsPath)) + Path.DirectorySeparatorChar;
                // For example, promptsPath "/p" with introFile "../x.wav" resolves to "/x.wav",
                // which does not start with "/p/", so the prompt is rejected.
                bool insidePrompts = Path.GetFullPath(path).StartsWith(promptsRoot, StringComparison.Ordinal);

                //make sure the intro *is* a wav inside the prompts folder, and exists
                if (insidePrompts && introFile.ToLower().EndsWith(".wav") && System.IO.File.Exists(path))
                {
                    // The as-cast yields null when the number is unknown or belongs to a DN that
                    // is not a queue, so nothing is saved.
                    TCX.Configuration.Queue q = (_tcxUtilities.ps.GetDNByNumber(queueNumber) as TCX.Configuration.Queue);
                    if (q != null)
                    {
                        // The stored value is the name relative to the prompts folder, not the
                        // full path.
                        q.IntroFile = introFile;
                        q.EnableIntro = true;
                        q.Save();
                        successful = true;
                    }
                }
                else
                {
                    _log.LogError("SetQueueIntro: Invalid Intro Prompt: {0}", introFile);
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
                return StatusCode(500);
            }
            // False covers both a rejected file and a missing queue.
            return Ok(successful);
        }
        #endregion
    }
}
