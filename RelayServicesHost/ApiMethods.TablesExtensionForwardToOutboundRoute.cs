/*
 * Reads batches of rows from a set of PostgreSQL tables through Entity Framework Core, with one
 * method per table and every method built the same way. Each method does keyset paging: the caller
 * passes the largest key it already holds, and gets back the rows with strictly greater keys, in
 * ascending key order, capped at limitGet. Every call opens and disposes its own context from
 * GetPostgreSqlContextOptions, so calls share no tracked state or connection. To read a whole
 * table, a caller starts at 0 and passes back the key of the last row received. Any failure is
 * logged and the method returns an empty list instead of throwing.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using RelayServices.Data.Models;
using RelayServices.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace RelayServicesHost
{
    public partial class ApiMethods : IApiMethods
    {
        /// <summary>
        /// Returns up to limitGet rows whose idextensionforward is greater than currentMaxId.
        /// Example: the keys are 3, 7, 9 and 12, currentMaxId is 7 and limitGet is 2. The result is
        /// the rows keyed 9 and 12, so the next call should pass 12.
        /// </summary>
        public async Task<List<extensionforward>> Get_extensionforward(int currentMaxId = 0, int limitGet = 500)
        {
            // Starts as an empty list so that a non-null result comes back even when the query
            // throws. The variable is replaced only after ToListAsync finishes, so a failure never
            // returns part of a batch.
            List<extensionforward> extensionforward = new List<extensionforward>();
            try
            {
                // The context is disposed when the using block ends, which is after ToListAsync
                // has loaded the rows into memory. The returned entities therefore need no open
                // connection to be read.
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    // Where, OrderBy and Take are combined before execution, so the database
                    // applies the limit to rows that are already ordered. Without OrderBy, Take
                    // could return any subset, and the next cursor could skip rows. AsNoTracking
                    // leaves the read-only results out of change tracking.
                    extensionforward = await context.extensionforward.Where(c => c.idextensionforward > currentMaxId).OrderBy(k => k.idextensionforward).AsNoTracking().Take(limitGet).ToListAsync();
                }
            }
            catch (Exception ex)
            {
                // The paging arguments are logged with the exception so the failed batch can be
                // identified. The exception goes no further, so the caller gets the same empty
                // list it would get at the end of the table.
                _log.LogError(ex, "Get_extensionforward currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }
            return extensionforward;
        }

        /// <summary>
        /// Same keyset read, keyed by idextensionrule2profile. With the default currentMaxId of 0,
        /// rows whose key is 0 or below are never returned.
        /// </summary>
        public async Task<List<extensionrule2profile>> Get_extensionrule2profile(int currentMaxId = 0, int limitGet = 500)
        {
            List<extensionrule2profile> extensionrule2profile = new List<extensionrule2profile>();
            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    extensionrule2profile = await context.extensionrule2profile.Where(c => c.idextensionrule2profile > currentMaxId).OrderBy(k => k.idextensionrule2profile).AsNoTracking().Take(limitGet).ToListAsync();
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_extensionrule2profile currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }
            return extensionrule2profile;
        }

        /// <summary>
        /// Pages by fkiddn, not by an id column of the table's own. The value passed back as
        /// currentMaxId must be the fkiddn of the last row received.
        /// </summary>
        public async Task<List<externalline>> Get_externalline(int currentMaxId = 0, int limitGet = 500)
        {
            List<externalline> externalline = new List<externalline>();
            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    // Filters and orders on fkiddn alike, because the cursor only advances
                    // correctly when the filter column and the sort column are the same.
                    externalline = await context.externalline.Where(c => c.fkiddn > currentMaxId).OrderBy(k => k.fkiddn).AsNoTracking().Take(limitGet).ToListAsync();
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_externalline currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }
            return externalline;
        }

        /// <summary>
        /// Like Get_externalline, this method uses fkiddn as both the cursor and the sort key.
        /// </summary>
        public async Task<List<faxextension>> Get_faxextension(int currentMaxId = 0, int limitGet = 500)
        {
            List<faxextension> faxextension = new List<faxextension>();
            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    faxextension = await context.faxextension.Where(c => c.fkiddn > currentMaxId).OrderBy(k => k.fkiddn).AsNoTracking().Take(limitGet).ToListAsync();
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_faxextension currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }
            return faxextension;
        }

        /// <summary>
        /// Pages by idfwdprofile. A limitGet of 0 makes Take return no rows, which looks the same
        /// to the caller as a table with nothing left.
        /// </summary>
        public async Task<List<fwdprofile>> Get_fwdprofile(int currentMaxId = 0, int limitGet = 500)
        {
            List<fwdprofile> fwdprofile = new List<fwdprofile>();
            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    fwdprofile = await context.fwdprofile.Where(c => c.idfwdprofile > currentMaxId).OrderBy(k => k.idfwdprofile).AsNoTracking().Take(limitGet).ToListAsync();
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_fwdprofile currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }
            return fwdprofile;
        }

        /// <summary>
        /// Pages by idgateway. Example with the default limit of 500 and dense keys 1 to 1200: the
        /// calls passing 0, 500 and 1000 return 500, 500 and 200 rows, and the call passing 1200
        /// returns none.
        /// </summary>
        public async Task<List<gateway>> Get_gateway(int currentMaxId = 0, int limitGet = 500)
        {
            List<gateway> gateway = new List<gateway>();
            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    // The filter and the limit are translated into the SQL query, so each call
                    // reads at most limitGet rows, however large the table is.
                    gateway = await context.gateway.Where(c => c.idgateway > currentMaxId).OrderBy(k => k.idgateway).AsNoTracking().Take(limitGet).ToListAsync();
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_gateway currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }
            return gateway;
        }

        /// <summary>
        /// Pages by idgatewaytplvalue. Its context is separate from the one used by Get_gateway, so
        /// the two reads are not done as one snapshot.
        /// </summary>
        public async Task<List<gatewaytplvalue>> Get_gatewaytplvalue(int currentMaxId = 0, int limitGet = 500)
        {
            List<gatewaytplvalue> gatewaytplvalue = new List<gatewaytplvalue>();
            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    gatewaytplvalue = await context.gatewaytplvalue.Where(c => c.idgatewaytplvalue > currentMaxId).OrderBy(k => k.idgatewaytplvalue).AsNoTracking().Take(limitGet).ToListAsync();
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_gatewaytplvalue currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }
            return gatewaytplvalue;
        }

        /// <summary>
        /// Pages by idgrp, using the same pattern of a fresh context, an ascending key and a limit.
        /// </summary>
        public async Task<List<grp>> Get_grp(int currentMaxId = 0, int limitGet = 500)
        {
            List<grp> grp = new List<grp>();
            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    // Because the comparison is strict, passing the key of the last row received
                    // does not return that row again.
                    grp = await context.grp.Where(c => c.idgrp > currentMaxId).OrderBy(k => k.idgrp).AsNoTracking().Take(limitGet).ToListAsync();
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_grp currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }
            return grp;
        }

        /// <summary>
        /// Pages by idgrpprop. An error here is logged under the name Get_grpprop, with the cursor
        /// and the limit.
        /// </summary>
        public async Task<List<grpprop>> Get_grpprop(int currentMaxId = 0, int limitGet = 500)
        {
            List<grpprop> grpprop = new List<grpprop>();
            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    grpprop = await context.grpprop.Where(c => c.idgrpprop > currentMaxId).OrderBy(k => k.idgrpprop).AsNoTracking().Take(limitGet).ToListAsync();
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_grpprop currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }
            return grpprop;
        }

        /// <summary>
        /// Pages by idgwpar. Rows come back in ascending order, so the key of the last element is
        /// the largest in the batch.
        /// </summary>
        public async Task<List<gwpar>> Get_gwpar(int currentMaxId = 0, int limitGet = 500)
        {
            List<gwpar> gwpar = new List<gwpar>();
            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    gwpar = await context.gwpar.Where(c => c.idgwpar > currentMaxId).OrderBy(k => k.idgwpar).AsNoTracking().Take(limitGet).ToListAsync();
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_gwpar currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }
            return gwpar;
        }

        /// <summary>
        /// Pages by idgwpar2gateway. Every call applies its own limit, so reading related tables
        /// takes separate cursors, one per table.
        /// </summary>
        public async Task<List<gwpar2gateway>> Get_gwpar2gateway(int currentMaxId = 0, int limitGet = 500)
        {
            List<gwpar2gateway> gwpar2gateway = new List<gwpar2gateway>();
            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    // AsNoTracking means changes made to the returned objects are not saved
                    // through this context, which is disposed straight after the read.
                    gwpar2gateway = await context.gwpar2gateway.Where(c => c.idgwpar2gateway > currentMaxId).OrderBy(k => k.idgwpar2gateway).AsNoTracking().Take(limitGet).ToListAsync();
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_gwpar2gateway currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }
            return gwpar2gateway;
        }

        /// <summary>
        /// Pages by idgwpar2parvalue, keyset read as in the methods above.
        /// </summary>
        public async Task<List<gwpar2parvalue>> Get_gwpar2parvalue(int currentMaxId = 0, int limitGet = 500)
        {
            List<gwpar2parvalue> gwpar2parvalue = new List<gwpar2parvalue>();
            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    gwpar2parvalue = await context.gwpar2parvalue.Where(c => c.idgwpar2parvalue > currentMaxId).OrderBy(k => k.idgwpar2parvalue).AsNoTracking().Take(limitGet).ToListAsync();
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_gwpar2parvalue currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }
            return gwpar2parvalue;
        }

        /// <summary>
        /// Pages by idgwparvalue. With the default arguments, the first call returns up to the 500
        /// lowest keys above 0.
        /// </summary>
        public async Task<List<gwparvalue>> Get_gwparvalue(int currentMaxId = 0, int limitGet = 500)
        {
            List<gwparvalue> gwparvalue = new List<gwparvalue>();
            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    gwparvalue = await context.gwparvalue.Where(c => c.idgwparvalue > currentMaxId).OrderBy(k => k.idgwparvalue).AsNoTracking().Take(limitGet).ToListAsync();
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_gwparvalue currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }
            return gwparvalue;
        }

        /// <summary>
        /// Pages by idholiday, in ascending key order.
        /// </summary>
        public async Task<List<holiday>> Get_holiday(int currentMaxId = 0, int limitGet = 500)
        {
            List<holiday> holiday = new List<holiday>();
            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    // Rows added with keys at or below a cursor the caller has already passed are
                    // not picked up by later calls that use higher cursors.
                    holiday = await context.holiday.Where(c => c.idholiday > currentMaxId).OrderBy(k => k.idholiday).AsNoTracking().Take(limitGet).ToListAsync();
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_holiday currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }
            return holiday;
        }

        /// <summary>
        /// Pages by idinboundrule, same read as the other methods.
        /// </summary>
        public async Task<List<inboundrule>> Get_inboundrule(int currentMaxId = 0, int limitGet = 500)
        {
            List<inboundrule> inboundrule = new List<inboundrule>();
            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    inboundrule = await context.inboundrule.Where(c => c.idinboundrule > currentMaxId).OrderBy(k => k.idinboundrule).AsNoTracking().Take(limitGet).ToListAsync();
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_inboundrule currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }
            return inboundrule;
        }

        /// <summary>
        /// The third method keyed by fkiddn. The cursor for this table is an fkiddn value.
        /// </summary>
        public async Task<List<ivr>> Get_ivr(int currentMaxId = 0, int limitGet = 500)
        {
            List<ivr> ivr = new List<ivr>();
            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    ivr = await context.ivr.Where(c => c.fkiddn > currentMaxId).OrderBy(k => k.fkiddn).AsNoTracking().Take(limitGet).ToListAsync();
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_ivr currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }
            return ivr;
        }

        /// <summary>
        /// Pages by idivrmenuitem, in ascending key order.
        /// </summary>
        public async Task<List<ivrmenuitem>> Get_ivrmenuitem(int currentMaxId = 0, int limitGet = 500)
        {
            List<ivrmenuitem> ivrmenuitem = new List<ivrmenuitem>();
            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    ivrmenuitem = await context.ivrmenuitem.Where(c => c.idivrmenuitem > currentMaxId).OrderBy(k => k.idivrmenuitem).AsNoTracking().Take(limitGet).ToListAsync();
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_ivrmenuitem currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }
            return ivrmenuitem;
        }
        /// <summary>
        /// Pages by a column named id, the only method here with that key name.
        /// </summary>
        public async Task<List<meetingsession>> Get_meetingsession(int currentMaxId = 0, int limitGet = 500)
        {
            List<meetingsession> meetingsession = new List<meetingsession>();
            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    // The cursor passed back is the id of the last row received. The method does
                    // no other conversion or validation.
                    meetingsession = await context.meetingsession.Where(c => c.id > currentMaxId).OrderBy(k => k.id).AsNoTracking().Take(limitGet).ToListAsync();
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_meetingsession currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }
            return meetingsession;
        }

        /// <summary>
        /// Pages by idmpch14. With the default limit, a caller reads at most 500 history rows per
        /// call, and passes the largest idmpch14 to continue.
        /// </summary>
        public async Task<List<myphone_callhistory_v14>> Get_myphone_callhistory_v14(int currentMaxId = 0, int limitGet = 500)
        {
            List<myphone_callhistory_v14> myphone_callhistory_v14 = new List<myphone_callhistory_v14>();
            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    // The ordering and the limit run in the database, so the rows that come back
                    // are the next ones above the cursor in key order.
                    myphone_callhistory_v14 = await context.myphone_callhistory_v14.Where(c => c.idmpch14 > currentMaxId).OrderBy(k => k.idmpch14).AsNoTracking().Take(limitGet).ToListAsync();
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_myphone_callhistory_v14 currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }
            return myphone_callhistory_v14;
        }

        /// <summary>
        /// Pages by idoutboundroute, the last of the table readers, with the same error handling.
        /// </summary>
        public async Task<List<outboundroute>> Get_outboundroute(int currentMaxId = 0, int limitGet = 500)
        {
            List<outboundroute> outboundroute = new List<outboundroute>();
            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    outboundroute = await context.outboundroute.Where(c => c.idoutboundroute > currentMaxId).OrderBy(k => k.idoutboundroute).AsNoTracking().Take(limitGet).ToListAsync();
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_outboundroute currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }
            // Returns either the fetched batch or the empty list from the start, which is what a
            // caller gets after a logged exception.
            return outboundroute;
        }

    }
}
