using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

using RelayServices.Data.Models;
using RelayServices.Data.TcxClones;
using RelayServices.Utilities;

using TCX.Configuration;

namespace RelayServicesHost
{
    /// <summary>
    /// Contains raw TCX API Method calls.
    /// </summary>
    public partial class ApiMethods : IApiMethods
    {
        /// <summary>
        /// https://devnet.3cx.com/display/REST/rulecondition
        /// </summary>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<List<rulecondition>> Get_rulecondition(int currentMaxId = 0, int limitGet = 500)
        {
            List<rulecondition> rulecondition = new List<rulecondition>();
            try
            {
                // Each call creates its own short-lived context from the shared options, because a
                // DbContext must not be used by more than one task at a time.
                using var context = new PostgreSqlContext(GetPostgreSqlContextOptions());
                // The caller pages through the table by passing the largest id it has already
                // received as currentMaxId. The rows come in id order, so that id is the last of
                // the page and no row above it is skipped.
                rulecondition = await context.rulecondition.Where(c => c.idrulecondition > currentMaxId)
                        .OrderBy(k => k.idrulecondition)
                        .Take(limitGet).AsNoTracking().ToListAsync();
            }
            catch (Exception ex)
            {
                // On any database error the exception is logged and an empty list is returned, so
                // the caller cannot tell a failure apart from having reached the end of the table.
                _log.LogError(ex, "Get_rulecondition currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }
            return rulecondition;
        }

        /// <summary>
        /// https://devnet.3cx.com/display/REST/rulehours
        /// </summary>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<List<rulehours>> Get_rulehours(int currentMaxId = 0, int limitGet = 500)
        {
            List<rulehours> rulehours = new List<rulehours>();
            try
            {
                using var context = new PostgreSqlContext(GetPostgreSqlContextOptions());
                rulehours = await context.rulehours.Where(c => c.idrulehours > currentMaxId)
                        .OrderBy(k => k.idrulehours)
                        .Take(limitGet).AsNoTracking().ToListAsync();
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_rulehours currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }
            return rulehours;
        }

        /// <summary>
        /// https://devnet.3cx.com/display/REST/s_push
        /// </summary>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<List<s_push>> Get_s_push(int currentMaxId = 0, int limitGet = 500)
        {
            List<s_push> s_push = new List<s_push>();
            try
            {
                using var context = new PostgreSqlContext(GetPostgreSqlContextOptions());
                s_push = await context.s_push.Where(c => c.id > currentMaxId)
                        .OrderBy(k => k.id)
                        .Take(limitGet).AsNoTracking().ToListAsync();
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_s_push currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }
            return s_push;
        }

        /// <summary>
        /// https://devnet.3cx.com/display/REST/s_qcallback
        /// </summary>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<List<s_qcallback>> Get_s_qcallback(int currentMaxId = 0, int limitGet = 500)
        {
            List<s_qcallback> s_qcallback = new List<s_qcallback>();
            try
            {
                using var context = new PostgreSqlContext(GetPostgreSqlContextOptions());
                s_qcallback = await context.s_qcallback.Where(c => c.id > currentMaxId)
                        .OrderBy(k => k.id)
                        .Take(limitGet).AsNoTracking().ToListAsync();
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_s_qcallback currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }
            return s_qcallback;
        }

        /// <summary>
        /// https://devnet.3cx.com/display/REST/s_reporterconfig
        /// </summary>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<List<s_reporterconfig>> Get_s_reporterconfig(int currentMaxId = 0, int limitGet = 500)
        {
            List<s_reporterconfig> s_reporterconfig = new List<s_reporterconfig>();
            try
            {
                using var context = new PostgreSqlContext(GetPostgreSqlContextOptions());
                s_reporterconfig = await context.s_reporterconfig.Where(c => c.id > currentMaxId)
                        .OrderBy(k => k.id)
                        .Take(limitGet).AsNoTracking().ToListAsync();
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_s_reporterconfig currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }
            return s_reporterconfig;
        }

        /// <summary>
        /// https://devnet.3cx.com/display/REST/s_reportrequest
        /// </summary>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<List<s_reportrequest>> Get_s_reportrequest(int currentMaxId = 0, int limitGet = 500)
        {
            List<s_reportrequest> s_reportrequest = new List<s_reportrequest>();
            try
            {
                using var context = new PostgreSqlContext(GetPostgreSqlContextOptions());
                s_reportrequest = await context.s_reportrequest.Where(c => c.id > currentMaxId)
                        .OrderBy(k => k.id)
                        .Take(limitGet).AsNoTracking().ToListAsync();
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_s_reportrequest currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }
            return s_reportrequest;
        }

        /// <summary>
        /// https://devnet.3cx.com/display/REST/s_sbc
        /// </summary>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<List<s_sbc>> Get_s_sbc(int currentMaxId = 0, int limitGet = 500)
        {
            List<s_sbc> s_sbc = new List<s_sbc>();
            try
            {
                using var context = new PostgreSqlContext(GetPostgreSqlContextOptions());
                s_sbc = await context.s_sbc.Where(c => c.id > currentMaxId)
                        .OrderBy(k => k.id)
                        .Take(limitGet).AsNoTracking().ToListAsync();
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_s_sbc currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }
            return s_sbc;
        }

        /// <summary>
        /// https://devnet.3cx.com/display/REST/s_scheduledconf
        /// </summary>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<List<s_scheduledconf>> Get_s_scheduledconf(int currentMaxId = 0, int limitGet = 500)
        {
            List<s_scheduledconf> s_scheduledconf = new List<s_scheduledconf>();
            try
            {
                using var context = new PostgreSqlContext(GetPostgreSqlContextOptions());
                s_scheduledconf = await context.s_scheduledconf.Where(c => c.id > currentMaxId)
                        .OrderBy(k => k.id)
                        .Take(limitGet).AsNoTracking().ToListAsync();
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_s_scheduledconf currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }
            return s_scheduledconf;
        }

        /// <summary>
        /// https://devnet.3cx.com/display/REST/s_wakeupcalls
        /// </summary>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<List<s_wakeupcalls>> Get_s_wakeupcalls(int currentMaxId = 0, int limitGet = 500)
        {
            List<s_wakeupcalls> s_wakeupcalls = new List<s_wakeupcalls>();
            try
            {
                using var context = new PostgreSqlContext(GetPostgreSqlContextOptions());
                s_wakeupcalls = await context.s_wakeupcalls.Where(c => c.id > currentMaxId)
                        .OrderBy(k => k.id)
                        .Take(limitGet).AsNoTracking().ToListAsync();
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_s_wakeupcalls currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }
            return s_wakeupcalls;
        }

        /// <summary>
        /// https://devnet.3cx.com/display/REST/s_wmqueue
        /// </summary>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<List<s_wmqueue>> Get_s_wmqueue(int currentMaxId = 0, int limitGet = 500)
        {
            List<s_wmqueue> s_wmqueue = new List<s_wmqueue>();
            try
            {
                using var context = new PostgreSqlContext(GetPostgreSqlContextOptions());
                s_wmqueue = await context.s_wmqueue.Where(c => c.id > currentMaxId)
                        .OrderBy(k => k.id)
                        .Take(limitGet).AsNoTracking().ToListAsync();
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_s_wmqueue currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }
            return s_wmqueue;
        }

        /// <summary>
        /// https://devnet.3cx.com/display/REST/specialmenu
        /// </summary>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<List<specialmenu>> Get_specialmenu(int currentMaxId = 0, int limitGet = 500)
        {
            List<specialmenu> specialmenu = new List<specialmenu>();
            try
            {
                using var context = new PostgreSqlContext(GetPostgreSqlContextOptions());
                // Paging here uses fkiddn, the key field for this table, in place of a separate id
                // column.
                specialmenu = await context.specialmenu.Where(c => c.fkiddn > currentMaxId)
                        .OrderBy(k => k.fkiddn)
                        .Take(limitGet).AsNoTracking().ToListAsync();
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_specialmenu currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }
            return specialmenu;
        }

        /// <summary>
        /// https://devnet.3cx.com/display/REST/tenant
        /// </summary>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<List<tenant>> Get_tenant(int currentMaxId = 0, int limitGet = 500)
        {
            List<tenant> tenant = new List<tenant>();
            try
            {
                using var context = new PostgreSqlContext(GetPostgreSqlContextOptions());
                tenant = await context.tenant.Where(c => c.idtenant > currentMaxId)
                        .OrderBy(k => k.idtenant)
                        .Take(limitGet).AsNoTracking().ToListAsync();
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_tenant currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }
            return tenant;
        }

        /// <summary>
        /// https://devnet.3cx.com/display/REST/tenantprop
        /// </summary>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<List<tenantprop>> Get_tenantprop(int currentMaxId = 0, int limitGet = 500)
        {
            List<tenantprop> tenantprop = new List<tenantprop>();
            try
            {
                using var context = new PostgreSqlContext(GetPostgreSqlContextOptions());
                tenantprop = await context.tenantprop.Where(c => c.idtenantprop > currentMaxId)
                        .OrderBy(k => k.idtenantprop)
                        .Take(limitGet).AsNoTracking().ToListAsync();
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_tenantprop currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }
            return tenantprop;
        }

        /// <summary>
        /// https://devnet.3cx.com/display/REST/users
        /// </summary>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<List<users>> Get_users(int currentMaxId = 0, int limitGet = 500)
        {
            List<users> users = new List<users>();
            try
            {
                using var context = new PostgreSqlContext(GetPostgreSqlContextOptions());
                // Like the readers above, this query orders by iduser before Take. That
                // ordering makes each page the next limitGet users in id order, so the last iduser
                // of a page is a correct currentMaxId for the next call.
                users = await context.users.Where(c => c.iduser > currentMaxId)
                        .OrderBy(k => k.iduser)
                        .Take(limitGet).AsNoTracking().ToListAsync();
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_users currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }
            return users;
        }

        /// <summary>
        /// https://devnet.3cx.com/display/REST/voicemail
        /// </summary>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<List<voicemail>> Get_voicemail(int currentMaxId = 0, int limitGet = 500)
        {
            List<voicemail> voicemail = new List<voicemail>();
            try
            {
                using var context = new PostgreSqlContext(GetPostgreSqlContextOptions());
                // Ordering by idvoicemail before Take makes the paging complete. For example, with
                // limitGet = 500, pages begin after ids 0, then the 500th id, and so on, until an
                // empty list comes back.
                voicemail = await context.voicemail.Where(c => c.idvoicemail > currentMaxId)
                        .OrderBy(k => k.idvoicemail)
                        .Take(limitGet).AsNoTracking().ToListAsync();
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_voicemail currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }
            return voicemail;
        }

        /// <summary>
        /// This Method was created as a verion of using c# to run this Linux bash command:
        /// This command makes it possible for the DSU of the 3CX Phone System to create files and folders in the recording directory that the WebRTC account can read.
        /// chmod &lt;PERMISSIONS&gt; &lt;FOLDER PATH&gt;
        /// This allows a bare c# application to write to a phonesystem folder.
        /// folderPath = /var/lib/3cxpbx/Instance1/Data/Recordings/
        /// permissions = 777
        /// </summary>
        /// <param name="folderPath">folderPath - Full path to folder = "/var/lib/3cxpbx/Instance1/Data/Recordings/"</param>
        /// <param name="permissions">permissions - numerical chmod Linux permissions = "777"</param>
        /// <returns>bool - true for success</returns>
        public bool SetLinuxFolderPermissions(string folderPath, string permissions)
        {
            bool result = false;
            try
            {
                // Only Windows is rejected here. Every other platform value falls through and runs
                // the bash commands.
                if( _mySettings.Platform == OSPlatform.Windows )
                {
                    _log.LogError("SetLinuxFolderPermissions method is not compatible with Windows."); ;
                    return false;
                }
                // The path may name either a directory or a file, and both are accepted. The
                // existence check runs before any command is built, so a path that does not exist
                // never reaches the shell.
                if (string.IsNullOrWhiteSpace(folderPath) ||
                    (!System.IO.Directory.Exists(folderPath) && !System.IO.File.Exists(folderPath)))
                {
                    // There was a problem with the createCallRecordingFolder, so we want to stop trying to set Permissions on something that doesn't exist.
                    _log.LogError("Cannot set permissions on folder: '{0}'.  The folder does not exist.", folderPath);
                    return false;
                }
                if (string.IsNullOrWhiteSpace(permissions))
                {
                    _log.LogError("SetLinuxFolderPermissions method:  Missing permissions parameter.");
                    return false;
                }
                // The permissions value goes into the chmod command unquoted, so apart from the
                // "phonesystem" keyword only octal digits and symbolic mode characters may pass.
                // For example, "777" and "u+rwx,g+rx" are accepted, while any value containing a
                // space, semicolon or quote is rejected.
                if (permissions != "phonesystem" && !permissions.All(ch => "01234567ugoarwxXst+-=,".IndexOf(ch) >= 0))
                {
                    _log.LogError("SetLinuxFolderPermissions method:  Invalid permissions parameter.");
                    return false;
                }
                string chownResult = string.Empty;
                // The "phonesystem" keyword runs chown to the phonesystem user and group instead
                // of chmod, so this one value changes ownership rather than mode bits.
                if (permissions == "phonesystem")
                    chownResult = _utils.BashCmd("sudo chown phonesystem:phonesystem " + QuoteShellArgument(folderPath));
                else
                    chownResult = _utils.BashCmd("sudo chmod " + permissions + " " + QuoteShellArgument(folderPath));
                
                // Success is judged only by BashCmd returning empty or whitespace output, so any
                // text the command prints, including a warning, is reported as failure.
                if (string.IsNullOrWhiteSpace(chownResult)) result = true;
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Wraps a value in single quotes so the shell treats it as one literal argument.
        /// </summary>
        private static string QuoteShellArgument(string value)
        {
            // Each embedded single quote becomes '\'' (close the quote, add an escaped quote,
            // reopen), so a path such as a'b is passed as 'a'\''b' and the shell still receives it
            // as one argument.
            return "'" + value.Replace("'", "'\\''") + "'";
        }

        /// <summary>
        /// This speeds up the call by caching it.
        /// This is because DbContextOptions is threadsafe but not DbContext.  So sharing one will not work in a task.
        /// </summary>
        /// <returns></returns>
        public DbContextOptions<PostgreSqlContext> GetPostgreSqlContextOptions()
        {
            // The options are built once, on the first call, and reused afterwards. Changes to the
            // database settings made after that first call are not picked up. Two threads calling
            // at the same moment may each build options, and the last assignment wins.
            if (_pgOptions == null)
            {
                // The connection string is assembled from the settings values without escaping, so
                // a setting that contains a semicolon would split into extra connection keywords.
                var options = new DbContextOptionsBuilder<PostgreSqlContext>()
                    .UseNpgsql($"Host={_mySettings.DBHost};Port={_mySettings.DBPort};Database={_mySettings.DBName};Username={_mySettings.MasterDBUser};Password={_mySettings.MasterDBPassword}")
                    .Options;

                _pgOptions = options;
            }
            return _pgOptions;
        }


        /// <summary>
        /// Tests the current extension to see if it is enabled for System Admin rights.
        /// </summary>
        /// <param name="ext"></param>
        /// <returns></returns>
        public bool IsSysAdmin(string ext)
        {
            bool result = false;
            try
            {
                TCX.Configuration.Extension[] extensions = _tcxUtilities.ps.GetExtensions();
                // FirstOrDefault yields null for an unknown extension number. The null dereference
                // on the next line is caught below, and the method then returns false.
                TCX.Configuration.Extension extension = extensions.Where(c => c.Number == ext).FirstOrDefault();
                TCX.Configuration.DNProperty prop = extension.GetPropertyByName("EXT_MC_ACCESS_SYSTEM");
                // Only the exact string "1" grants admin rights. A missing property, any other
                // value, or an error all produce false.
                if (prop.Value == "1")
                    result = true;
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "IsSysAdmin ext={ext}", ext);
            }
            return result;
        }



        /// <summary>
        /// This returns the Server's Time Zone which is set as the Local Time Zone.
        /// </summary>        
        public TimeZoneInfo GetServerTimeZoneInfo()
        {
            return TimeZoneInfo.Local;
        }

        /// <summary>
        /// This method returns a list of tenant properties.
        /// </summary>
        /// <returns></returns>
        public List<TCX.Configuration.TenantProperty> GetTenantProperties()
        {
            List<TCX.Configuration.TenantProperty> result = new List<TCX.Configuration.TenantProperty>();
            try
            {
                // If the tenant lookup throws, the exception is logged and an empty list is
                // returned instead of null.
                result = _tcxUtilities.ps.GetTenant().GetProperties().ToList();
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Gets a Parameter by its name and clones it.
        /// </summary>
        /// <param name="parm">The Parameter name.</param>
        /// <returns>The Parameter clone if the Parameter is found, else null.</returns>

        public RelayServices.Data.TcxClones.Parameter GetCloneParameterByName(string parm)
        {
            try
            {
                // Any exception thrown by the lookup or by the clone step is logged with the
                // parameter name, and null is returned.
                return _tcxObjectCloner.CloneParameter(_tcxUtilities.ps.GetParameterByName(parm));
            }
            catch ( Exception ex )
            {
                _log.LogError(ex, "parm=" + parm);
                return null;
            }
        }


        /// <summary>
        /// This returns a TCX Call Control Parameter.  These parameters are used throughout the 3CX call control process.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public TCX.Configuration.Parameter GetParameterByName(string name)
        {
            try
            {
                // This reads through PhoneSystem.Root directly, not through _tcxUtilities.ps as
                // the other methods here do.
                return TCX.Configuration.PhoneSystem.Root.GetParameterByName(name);
            }
            catch ( Exception e )
            {
                _log.LogError(e, "GetParameterByName Name=" + name);
                return null;
            }
        }


        /// <summary>
        /// Creates a random number of the given length to be used as a VMPIN.
        /// </summary>
        public string CreateVMPIN(int length)
        {
            
            StringBuilder res = new StringBuilder();
            const string valid = "1234567890";
            // The loop runs exactly length times. A length of zero or a negative length gives an
            // empty string.
            while (0 < length--)
            {
                // RandomNumberGenerator.GetInt32 gives a cryptographically strong index that is
                // uniform across the ten digits. A leading zero is possible, so the PIN must stay
                // a string to keep its length.
                res.Append(valid[RandomNumberGenerator.GetInt32(valid.Length)]);
            }
            return res.ToString();
        }

        /// <summary>
        /// Needed a DRY list of ConferencePlaceExtensions.
        /// </summary>
        public List<RelayServices.Data.TcxClones.ConferencePlaceExtension> CloneConferencePlaceExtensionArray(IEnumerable<TCX.Configuration.ConferencePlaceExtension> originalObjectList, int cloneDepth)
        {
            try
            {
                List<RelayServices.Data.TcxClones.ConferencePlaceExtension> cloneObjectList = new List<RelayServices.Data.TcxClones.ConferencePlaceExtension>();
                // A null input list produces an empty list rather than null. Null is returned only
                // when cloning one of the elements throws.
                if (originalObjectList != null)
                {
                    foreach (TCX.Configuration.ConferencePlaceExtension conf in originalObjectList)
                        cloneObjectList.Add(_tcxObjectCloner.CloneConferencePlaceExtension(conf, cloneDepth));
                }
                return cloneObjectList;
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
                return null;
            }
        }


        /// <summary>
        /// This method updates the Outbound_CallerId (Called Number shown to Callees) property on an Extension.
        /// </summary>
        /// <param name="extNumber">The Extension number as string.  "1005"</param>
        /// <param name="newCallerId">The new Outbound CallerID as string. "+12125551212"</param>
        /// <returns></returns>
        public bool UpdateExtOutboundCallerID(string extNumber, string newCallerId)
        {
            var success = false;
            try
            {
                _log.LogInformation("UpdateExtOutboundCallerID: extNumber={extNumber}, newCallerId={newCallerId}", extNumber, newCallerId);
                // The pattern match updates only a DN that is an Extension. A number that is
                // unknown, or that belongs to another kind of DN, leaves success false without
                // logging an error.
                if (_tcxUtilities.ps.GetDNByNumber(extNumber) is TCX.Configuration.Extension e)
                {
                    e.OutboundCallerID = newCallerId;
                    // The new caller ID is persisted only by Save. If Save throws, success stays
                    // false even though the in-memory object has already been changed.
                    e.Save();
                    success = true;
                }
            }
            catch (Exception ex)
            {
                _log.LogError("UpdateExtOutboundCallerID: extNumber={extNumber},newCallerId={newCallerId} Error: {Message}", extNumber, newCallerId, ex.Message);
            }

            return success;
        }

    }
}
