/*
 * Reads the tables from chat_results to extension page by page through Entity Framework Core.
 * Every method except Get_eventmessage opens its own PostgreSqlContext, keeps the rows whose key
 * column is above currentMaxId, sorts them by that key and returns at most limitGet of them
 * untracked. A caller reads a whole table by calling again, passing the largest key from the last
 * page, until a page comes back empty. Nothing carries over from one call to the next apart from
 * the logger and the context options, so calls for different tables can run in any order. If the
 * query throws, the error is logged and an empty list is returned.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using RelayServices.Data.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RelayServicesHost
{
    public partial class ApiMethods : IApiMethods
    {
        /// <summary>
        /// This is keyset paging on id. Take ids 1 to 1200, with currentMaxId 0 and limitGet 500:
        /// the calls return ids 1–500, then 501–1000 when 500 is passed, then 1001–1200, then an
        /// empty list. The filter compares values, not positions, so gaps in the ids do not shift
        /// the pages.
        /// </summary>
        public async Task<List<chat_results>> Get_chat_results(int currentMaxId = 0, int limitGet = 500)
        {
            // The list starts empty, so a failed query still returns an empty, non-null list. The
            // caller cannot tell that apart from having reached the end of the table; only the log
            // shows the difference.
            List<chat_results> chat_results = new List<chat_results>();
            try
            {
                // A new context is created for each call and disposed before the method returns,
                // so no connection or tracked state is held between pages.
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    // OrderBy must come before Take so the page holds the lowest limitGet keys
                    // above currentMaxId. Without it the database could return any matching rows,
                    // and advancing to the largest key returned would skip the rest. AsNoTracking
                    // gives detached rows, which are only read here. A limitGet of 0 gives an
                    // empty list.
                    chat_results = await context.chat_results.Where(c => c.id > currentMaxId).OrderBy(k => k.id).AsNoTracking().Take(limitGet).ToListAsync();
                }
            }
            catch (Exception ex)
            {
                // Both paging arguments go into the structured log, so the failed page can be
                // retried from the same point.
                _log.LogError(ex, "Get_chat_results currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }
            // On success the list is in ascending id order, so its last element holds the
            // currentMaxId for the next call.
            return chat_results;
        }

        /// <summary>
        /// Pages cl_calls by id in the same way as Get_chat_results.
        /// </summary>
        public async Task<List<cl_calls>> Get_cl_calls(int currentMaxId = 0, int limitGet = 500)
        {
            List<cl_calls> cl_calls = new List<cl_calls>();
            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    // The filter, order and limit all run in the database as one query, so only
                    // limitGet rows at most cross the connection.
                    cl_calls = await context.cl_calls.Where(c => c.id > currentMaxId).OrderBy(k => k.id).AsNoTracking().Take(limitGet).ToListAsync();
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_cl_calls currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }
            return cl_calls;
        }

        public async Task<List<cl_participants>> Get_cl_participants(int currentMaxId = 0, int limitGet = 500)
        {
            List<cl_participants> cl_participants = new List<cl_participants>();
            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    cl_participants = await context.cl_participants.Where(c => c.id > currentMaxId).OrderBy(k => k.id).AsNoTracking().Take(limitGet).ToListAsync();
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_cl_participants currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }
            return cl_participants;
        }

        /// <summary>
        /// Pages cl_party_info by id. The result for one currentMaxId can change between calls only
        /// when rows with higher ids are added or removed meanwhile.
        /// </summary>
        public async Task<List<cl_party_info>> Get_cl_party_info(int currentMaxId = 0, int limitGet = 500)
        {
            List<cl_party_info> cl_party_info = new List<cl_party_info>();
            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    cl_party_info = await context.cl_party_info.Where(c => c.id > currentMaxId).OrderBy(k => k.id).AsNoTracking().Take(limitGet).ToListAsync();
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_cl_party_info currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }
            return cl_party_info;
        }

        public async Task<List<cl_segments>> Get_cl_segments(int currentMaxId = 0, int limitGet = 500)
        {
            List<cl_segments> cl_segments = new List<cl_segments>();
            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    cl_segments = await context.cl_segments.Where(c => c.id > currentMaxId).OrderBy(k => k.id).AsNoTracking().Take(limitGet).ToListAsync();
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_cl_segments currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }
            return cl_segments;
        }

        /// <summary>
        /// Here the key is idcodec rather than id, so both currentMaxId and the value to pass next
        /// are idcodec values. Each method below likewise pages on the column named in its Where
        /// and OrderBy.
        /// </summary>
        public async Task<List<codec>> Get_codec(int currentMaxId = 0, int limitGet = 500)
        {
            List<codec> codec = new List<codec>();
            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    codec = await context.codec.Where(c => c.idcodec > currentMaxId).OrderBy(k => k.idcodec).AsNoTracking().Take(limitGet).ToListAsync();
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_codec currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }
            return codec;
        }

        /// <summary>
        /// Paged on idcodec2gateway; the page ends at the last idcodec2gateway returned.
        /// </summary>
        public async Task<List<codec2gateway>> Get_codec2gateway(int currentMaxId = 0, int limitGet = 500)
        {
            List<codec2gateway> codec2gateway = new List<codec2gateway>();
            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    codec2gateway = await context.codec2gateway.Where(c => c.idcodec2gateway > currentMaxId).OrderBy(k => k.idcodec2gateway).AsNoTracking().Take(limitGet).ToListAsync();
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_codec2gateway currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }
            return codec2gateway;
        }

        /// <summary>
        /// Paged on fkiddn rather than on a column of its own, so the caller advances by the last
        /// fkiddn returned.
        /// </summary>
        public async Task<List<conferenceplaceextension>> Get_conferenceplaceextension(int currentMaxId = 0, int limitGet = 500)
        {
            List<conferenceplaceextension> conferenceplaceextension = new List<conferenceplaceextension>();
            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    conferenceplaceextension = await context.conferenceplaceextension.Where(c => c.fkiddn > currentMaxId).OrderBy(k => k.fkiddn).AsNoTracking().Take(limitGet).ToListAsync();
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_conferenceplaceextension currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }
            return conferenceplaceextension;
        }

        /// <summary>
        /// Paged on idconferenceplaceproperties, in ascending order of that column.
        /// </summary>
        public async Task<List<conferenceplaceproperties>> Get_conferenceplaceproperties(int currentMaxId = 0, int limitGet = 500)
        {
            List<conferenceplaceproperties> conferenceplaceproperties = new List<conferenceplaceproperties>();
            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    conferenceplaceproperties = await context.conferenceplaceproperties.Where(c => c.idconferenceplaceproperties > currentMaxId).OrderBy(k => k.idconferenceplaceproperties).AsNoTracking().Take(limitGet).ToListAsync();
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_conferenceplaceproperties currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }
            return conferenceplaceproperties;
        }

        /// <summary>
        /// Paged on iddevinfo, so limitGet caps the rows and currentMaxId is an iddevinfo value.
        /// </summary>
        public async Task<List<devinfo>> Get_devinfo(int currentMaxId = 0, int limitGet = 500)
        {
            List<devinfo> devinfo = new List<devinfo>();
            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    devinfo = await context.devinfo.Where(c => c.iddevinfo > currentMaxId).OrderBy(k => k.iddevinfo).AsNoTracking().Take(limitGet).ToListAsync();
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_devinfo currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }
            return devinfo;
        }

        /// <summary>
        /// Paged on iddn, filtered and ordered on the same column, which keeps the pages from
        /// overlapping.
        /// </summary>
        public async Task<List<dn>> Get_dn(int currentMaxId = 0, int limitGet = 500)
        {
            List<dn> dn = new List<dn>();
            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    dn = await context.dn.Where(c => c.iddn > currentMaxId).OrderBy(k => k.iddn).AsNoTracking().Take(limitGet).ToListAsync();
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_dn currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }
            return dn;
        }

        /// <summary>
        /// Paged on iddngrp in the same way.
        /// </summary>
        public async Task<List<dngrp>> Get_dngrp(int currentMaxId = 0, int limitGet = 500)
        {
            List<dngrp> dngrp = new List<dngrp>();
            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    dngrp = await context.dngrp.Where(c => c.iddngrp > currentMaxId).OrderBy(k => k.iddngrp).AsNoTracking().Take(limitGet).ToListAsync();
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_dngrp currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }
            return dngrp;
        }

        /// <summary>
        /// Paged on iddnprop in the same way.
        /// </summary>
        public async Task<List<dnprop>> Get_dnprop(int currentMaxId = 0, int limitGet = 500)
        {
            List<dnprop> dnprop = new List<dnprop>();
            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    dnprop = await context.dnprop.Where(c => c.iddnprop > currentMaxId).OrderBy(k => k.iddnprop).AsNoTracking().Take(limitGet).ToListAsync();
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_dnprop currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }
            return dnprop;
        }

        /// <summary>
        /// Paged on iddnrange2rule in the same way.
        /// </summary>
        public async Task<List<dnrange2rule>> Get_dnrange2rule(int currentMaxId = 0, int limitGet = 500)
        {
            List<dnrange2rule> dnrange2rule = new List<dnrange2rule>();
            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    dnrange2rule = await context.dnrange2rule.Where(c => c.iddnrange2rule > currentMaxId).OrderBy(k => k.iddnrange2rule).AsNoTracking().Take(limitGet).ToListAsync();
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_dnrange2rule currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }
            return dnrange2rule;
        }

        /// <summary>
        /// Paged on ideventlog. A table that keeps growing can be followed by polling with the last
        /// ideventlog seen: later calls return only the newer rows.
        /// </summary>
        public async Task<List<eventlog>> Get_eventlog(int currentMaxId = 0, int limitGet = 500)
        {
            List<eventlog> eventlog = new List<eventlog>();
            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    eventlog = await context.eventlog.Where(c => c.ideventlog > currentMaxId).OrderBy(k => k.ideventlog).AsNoTracking().Take(limitGet).ToListAsync();
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_eventlog currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }
            return eventlog;
        }

        /// <summary>
        /// Takes no paging arguments and reads the whole eventmessage table in one query into one
        /// list, however many rows it holds.
        /// </summary>
        public async Task<List<eventmessage>> Get_eventmessage()
        {
            List<eventmessage> eventmessage = new List<eventmessage>();
            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    // There is no OrderBy here, so the rows come back in whatever order the
                    // database returns them.
                    eventmessage = await context.eventmessage.AsNoTracking().ToListAsync();
                }
            }
            catch (Exception ex)
            {
                // Logged without arguments, since this query has none.
                _log.LogError(ex, "Get_eventmessage");
            }
            // Holds every row on success, or the empty starting list if the query threw.
            return eventmessage;
        }

        /// <summary>
        /// Paged on idextblf in the same way.
        /// </summary>
        public async Task<List<extblf>> Get_extblf(int currentMaxId = 0, int limitGet = 500)
        {
            List<extblf> extblf = new List<extblf>();
            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    extblf = await context.extblf.Where(c => c.idextblf > currentMaxId).OrderBy(k => k.idextblf).AsNoTracking().Take(limitGet).ToListAsync();
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_extblf currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }
            return extblf;
        }

        /// <summary>
        /// Paged on idextdevice in the same way.
        /// </summary>
        public async Task<List<extdevice>> Get_extdevice(int currentMaxId = 0, int limitGet = 500)
        {
            List<extdevice> extdevice = new List<extdevice>();
            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    extdevice = await context.extdevice.Where(c => c.idextdevice > currentMaxId).OrderBy(k => k.idextdevice).AsNoTracking().Take(limitGet).ToListAsync();
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_extdevice currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }
            return extdevice;
        }

        /// <summary>
        /// Like Get_conferenceplaceextension, this is paged on fkiddn, so currentMaxId is an fkiddn
        /// value.
        /// </summary>
        public async Task<List<extension>> Get_extension(int currentMaxId = 0, int limitGet = 500)
        {
            List<extension> extension = new List<extension>();
            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    extension = await context.extension.Where(c => c.fkiddn > currentMaxId).OrderBy(k => k.fkiddn).AsNoTracking().Take(limitGet).ToListAsync();
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_extension currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }
            // As in every method here, the return sits after the catch, so a failure gives an
            // empty list rather than an exception.
            return extension;
        }
    }
}
