/*
 * Reads rows from many PostgreSQL tables in pages, with one method per table and the same shape in
 * each. Each method opens its own PostgreSqlContext built from GetPostgreSqlContextOptions. It
 * keeps the rows whose key column is above currentMaxId, sorts them by that key in ascending
 * order, and reads at most limitGet of them without change tracking. The context is disposed
 * before the method returns. Paging works by key: passing the largest key of one page as the next
 * currentMaxId gives the following page. On any exception the method logs the error and returns an
 * empty list.
 */
using Microsoft.Azure.ServiceBus.Core;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using RelayServices.Data;
using RelayServices.Data.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LanvoLix.Common;

namespace RelayServicesHost
{
    public partial class ApiMethods : IApiMethods
    {
        /// <summary>
        /// Returns the next page of outboundrule rows after currentMaxId, keyed on idoutboundrule.
        /// For example, with ids 1 to 1200 and limitGet 500, calls with currentMaxId 0, 500 and
        /// 1000 return ids 1-500, 501-1000 and 1001-1200, and a call with 1200 returns an empty
        /// list.
        /// </summary>
        public async Task<List<outboundrule>> Get_outboundrule(int currentMaxId = 0, int limitGet = 500)
        {
            // Created before the try so that an exception, caught below, still leaves an empty,
            // non-null list to return.
            List<outboundrule> result = new List<outboundrule>();
            try
            {
                // A fresh context per call means no entity state carries over between calls, and
                // the using block closes the connection even when the query throws.
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    // The filter, sort and limit are applied in the database query, not in memory.
                    // The default currentMaxId of 0 starts at the first key above zero, so rows
                    // with a key of zero or below are never returned. Ordering before Take keeps
                    // each page contiguous, so the next page starts right after this one's largest
                    // key. AsNoTracking returns detached entities, which suits a context that is
                    // disposed right after.
                    result = await context.outboundrule.Where(c => c.idoutboundrule > currentMaxId).OrderBy(k => k.idoutboundrule).Take(limitGet).AsNoTracking().ToListAsync();
                }
            }
            catch (Exception ex)
            {
                // The exception is logged with both paging arguments as structured values, so a
                // failed page can be identified. The caller then gets the empty list, which looks
                // the same as reaching the end of the table.
                _log.LogError(ex, "Get_outboundrule currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }

            // Holds the query result on success and stays empty on failure, so an empty return
            // needs the log to tell failure from the end of the data.
            return result;
        }

        public async Task<List<parameter>> Get_parameter(int currentMaxId = 0, int limitGet = 500)
        {
            List<parameter> result = new List<parameter>();
            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    // Same paging as Get_outboundrule, keyed on idparameter: the caller passes the
                    // largest idparameter it has received as the next currentMaxId.
                    result = await context.parameter.Where(c => c.idparameter > currentMaxId).OrderBy(k => k.idparameter).Take(limitGet).AsNoTracking().ToListAsync();
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_parameter currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }

            return result;
        }

        public async Task<List<parkextension>> Get_parkextension(int currentMaxId = 0, int limitGet = 500)
        {
            List<parkextension> result = new List<parkextension>();
            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    // Pages on the fkiddn column, not on a column named after the table, so the
                    // value passed as the next currentMaxId must be the largest fkiddn in this
                    // page.
                    result = await context.parkextension.Where(c => c.fkiddn > currentMaxId).OrderBy(k => k.fkiddn).Take(limitGet).AsNoTracking().ToListAsync();
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_parkextension currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }

            return result;
        }

        public async Task<List<phonebook>> Get_phonebook(int currentMaxId = 0, int limitGet = 500)
        {
            List<phonebook> result = new List<phonebook>();
            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    // Keyed on idphonebook. A limitGet of 0 returns an empty list because nothing
                    // is taken, even if matching rows exist.
                    result = await context.phonebook.Where(c => c.idphonebook > currentMaxId).OrderBy(k => k.idphonebook).Take(limitGet).AsNoTracking().ToListAsync();
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_phonebook currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }

            return result;
        }

        public async Task<List<phonedevice>> Get_phonedevice(int currentMaxId = 0, int limitGet = 500)
        {
            List<phonedevice> result = new List<phonedevice>();
            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    // Keyed on idphonedevice. A page shorter than limitGet means no rows with a
                    // larger key existed when the query ran.
                    result = await context.phonedevice.Where(c => c.idphonedevice > currentMaxId).OrderBy(k => k.idphonedevice).Take(limitGet).AsNoTracking().ToListAsync();
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_phonedevice currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }

            return result;
        }

        public async Task<List<prompt>> Get_prompt(int currentMaxId = 0, int limitGet = 500)
        {
            List<prompt> result = new List<prompt>();
            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    // Keyed on idprompt, with the same ascending order and limit as the methods
                    // above.
                    result = await context.prompt.Where(c => c.idprompt > currentMaxId).OrderBy(k => k.idprompt).Take(limitGet).AsNoTracking().ToListAsync();
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_prompt currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }

            return result;
        }

        public async Task<List<promptlang>> Get_promptlang(int currentMaxId = 0, int limitGet = 500)
        {
            List<promptlang> result = new List<promptlang>();
            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    // Keyed on idpromptlang. Each call runs as its own query, so rows added
                    // between calls show up on a later page only if their key is above the
                    // currentMaxId passed then.
                    result = await context.promptlang.Where(c => c.idpromptlang > currentMaxId).OrderBy(k => k.idpromptlang).Take(limitGet).AsNoTracking().ToListAsync();
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_promptlang currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }

            return result;
        }

        public async Task<List<provider>> Get_provider(int currentMaxId = 0, int limitGet = 500)
        {
            List<provider> result = new List<provider>();
            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    // Pages on fkidgateway, so the cursor for the next call is the largest
                    // fkidgateway value returned here.
                    result = await context.provider.Where(c => c.fkidgateway > currentMaxId).OrderBy(k => k.fkidgateway).Take(limitGet).AsNoTracking().ToListAsync();
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_provider currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }

            return result;
        }

        public async Task<List<prstorage>> Get_prstorage(int currentMaxId = 0, int limitGet = 500)
        {
            List<prstorage> result = new List<prstorage>();
            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    // Keyed on idprstorage, following the same filter, order and limit steps.
                    result = await context.prstorage.Where(c => c.idprstorage > currentMaxId).OrderBy(k => k.idprstorage).Take(limitGet).AsNoTracking().ToListAsync();
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_prstorage currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }

            return result;
        }

        public async Task<List<queue>> Get_queue(int currentMaxId = 0, int limitGet = 500)
        {
            List<queue> result = new List<queue>();
            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    // Pages on fkiddn, as Get_parkextension does, so the caller tracks the largest
                    // fkiddn of each page.
                    result = await context.queue.Where(c => c.fkiddn > currentMaxId).OrderBy(k => k.fkiddn).Take(limitGet).AsNoTracking().ToListAsync();
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_queue currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }

            return result;
        }

        public async Task<List<queue2dn>> Get_queue2dn(int currentMaxId = 0, int limitGet = 500)
        {
            List<queue2dn> result = new List<queue2dn>();
            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    // Keyed on idqueue2dn. For example, currentMaxId 40 with limitGet 10 returns
                    // the ten smallest ids above 40, in ascending order.
                    result = await context.queue2dn.Where(c => c.idqueue2dn > currentMaxId).OrderBy(k => k.idqueue2dn).Take(limitGet).AsNoTracking().ToListAsync();
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_queue2dn currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }

            return result;
        }

        public async Task<List<queue2managerdn>> Get_queue2managerdn(int currentMaxId = 0, int limitGet = 500)
        {
            List<queue2managerdn> result = new List<queue2managerdn>();
            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    // Keyed on idqueue2managerdn, using the same page-by-key scheme.
                    result = await context.queue2managerdn.Where(c => c.idqueue2managerdn > currentMaxId).OrderBy(k => k.idqueue2managerdn).Take(limitGet).AsNoTracking().ToListAsync();
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_queue2managerdn currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }

            return result;
        }

        public async Task<List<recording_participant>> Get_recording_participant(int currentMaxId = 0, int limitGet = 500)
        {
            List<recording_participant> result = new List<recording_participant>();
            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    // Pages on id_participant, so the next currentMaxId is the largest
                    // id_participant seen.
                    result = await context.recording_participant.Where(c => c.id_participant > currentMaxId).OrderBy(k => k.id_participant).Take(limitGet).AsNoTracking().ToListAsync();
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_recording_participant currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }

            return result;
        }

        public async Task<List<recordings>> Get_recordings(int currentMaxId = 0, int limitGet = 500)
        {
            List<recordings> result = new List<recordings>();
            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    // Pages on id_recording. Each row is read in full in one query, so large pages
                    // load every column of up to limitGet rows at once.
                    result = await context.recordings.Where(c => c.id_recording > currentMaxId).OrderBy(k => k.id_recording).Take(limitGet).AsNoTracking().ToListAsync();
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_recordings currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }

            return result;
        }

        public async Task<List<ringgroup>> Get_ringgroup(int currentMaxId = 0, int limitGet = 500)
        {
            List<ringgroup> result = new List<ringgroup>();
            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    // Pages on fkiddn, so the cursor comes from that column of the rows returned.
                    result = await context.ringgroup.Where(c => c.fkiddn > currentMaxId).OrderBy(k => k.fkiddn).Take(limitGet).AsNoTracking().ToListAsync();
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_ringgroup currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }

            return result;
        }

        public async Task<List<ringgroup2dn>> Get_ringgroup2dn(int currentMaxId = 0, int limitGet = 500)
        {
            List<ringgroup2dn> result = new List<ringgroup2dn>();
            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    // Keyed on idringgroup2dn, ascending, with at most limitGet rows.
                    result = await context.ringgroup2dn.Where(c => c.idringgroup2dn > currentMaxId).OrderBy(k => k.idringgroup2dn).Take(limitGet).AsNoTracking().ToListAsync();
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_ringgroup2dn currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }

            return result;
        }

        public async Task<List<routepoint>> Get_routepoint(int currentMaxId = 0, int limitGet = 500)
        {
            List<routepoint> result = new List<routepoint>();
            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    // Pages on fkiddn, the same cursor column as the queue, ringgroup and
                    // parkextension reads.
                    result = await context.routepoint.Where(c => c.fkiddn > currentMaxId).OrderBy(k => k.fkiddn).Take(limitGet).AsNoTracking().ToListAsync();
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_routepoint currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }

            return result;
        }

        public async Task<List<rule2grp>> Get_rule2grp(int currentMaxId = 0, int limitGet = 500)
        {
            List<rule2grp> result = new List<rule2grp>();
            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    // Keyed on idrule2grp. Passing the last page's largest idrule2grp moves the
                    // read forward with no overlap.
                    result = await context.rule2grp.Where(c => c.idrule2grp > currentMaxId).OrderBy(k => k.idrule2grp).Take(limitGet).AsNoTracking().ToListAsync();
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_rule2grp currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }

            return result;
        }

        public async Task<List<rule2line>> Get_rule2line(int currentMaxId = 0, int limitGet = 500)
        {
            List<rule2line> result = new List<rule2line>();
            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    // Keyed on idrule2line, following the same filter-then-sort-then-limit order.
                    result = await context.rule2line.Where(c => c.idrule2line > currentMaxId).OrderBy(k => k.idrule2line).Take(limitGet).AsNoTracking().ToListAsync();
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_rule2line currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }

            return result;
        }

        public async Task<List<rulecalltype>> Get_rulecalltype(int currentMaxId = 0, int limitGet = 500)
        {
            List<rulecalltype> result = new List<rulecalltype>();
            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    // Keyed on idrulecalltype. Once the largest key in the table is passed as
                    // currentMaxId, the query returns an empty list.
                    result = await context.rulecalltype.Where(c => c.idrulecalltype > currentMaxId).OrderBy(k => k.idrulecalltype).Take(limitGet).AsNoTracking().ToListAsync();
                }
            }
            catch (Exception ex)
            {
                // A failure here is logged like the others, and the method still returns the empty
                // list created at the top.
                _log.LogError(ex, "Get_rulecalltype currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }

            return result;
        }
    }
}
