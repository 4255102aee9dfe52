/*
 * Reads rows from a set of PostgreSQL tables in id-ordered batches, so a caller can walk each
 * table from start to end. Every public method follows the same keyset pattern. It opens a fresh
 * PostgreSqlContext from the options returned by GetPostgreSqlContextOptions, selects rows whose
 * key is greater than currentMaxId, orders them by that key and returns at most limitGet of them.
 * A caller pages by passing the largest key of one batch back in as currentMaxId for the next
 * call, and stops when a batch comes back empty. Errors are logged through the injected logger and
 * turned into an empty list rather than thrown.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using RelayServices.Clone;
using RelayServices.Data;
using RelayServices.Data.Models;
using RelayServices.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using LanvoLix.Common;
using Microsoft.Extensions.Logging;


namespace RelayServicesHost
{    
    /// <summary>
    /// Reads the 3CX database tables in batches
    /// </summary>
    public partial class ApiMethods : IApiMethods
    {
        /// <summary>
        /// Receives every query failure from the Get_ methods, with currentMaxId and limitGet
        /// attached as structured properties.
        /// </summary>
        private readonly ILogger _log;
        private readonly ITcxObjectCloner _tcxObjectCloner;
        private readonly ITcxUtilities _tcxUtilities;
        private readonly MySettings _mySettings;
        private readonly SharedUtilities _utils;

        /// <summary>
        /// Static, so one options value is shared by every ApiMethods instance rather than held per
        /// object.
        /// </summary>
        private static DbContextOptions<PostgreSqlContext> _pgOptions;

        /// <summary>
        /// All services come from dependency injection; the logger arrives as
        /// ILogger&lt;ApiMethods&gt;, so its category is the class name, and it is stored as the
        /// non-generic ILogger.
        /// </summary>
        public ApiMethods(ILogger<ApiMethods> logger, IOptions<MySettings> mySettings, ITcxObjectCloner tcxObjectCloner, ITcxUtilities tcxUtilities, SharedUtilities utils)
        {
            _log = logger;
            _tcxObjectCloner = tcxObjectCloner;
            _tcxUtilities = tcxUtilities;
            // Reads IOptions<MySettings>.Value once here, so the instance keeps that one settings
            // object for its lifetime.
            _mySettings = mySettings.Value;
            _utils = utils;
        }

        /// <summary>
        /// Get announcement
        /// </summary>
        /// <param name="currentMaxId"></param>
        /// <param name="limitGet"></param>
        /// <returns></returns>
        public async Task<List<announcement>> Get_announcement(int currentMaxId = 0, int limitGet = 500)
        {
            // Starts as an empty list so the method returns an empty batch, not null, when the
            // query throws.
            List<announcement> announcement = new List<announcement>();

            // Any failure inside the try, from creating the context to running the query, is
            // caught below, so the caller never sees the exception.
            try
            {
                // A new context per call keeps calls independent, so batches of different tables
                // can be read concurrently without sharing a DbContext; the using block disposes
                // it even if the query throws.
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    // Keyset paging returns only ids above currentMaxId, sorted ascending and
                    // capped at limitGet. With the defaults (0, 500) and ids 1 to 1200, the first
                    // call returns 1 to 500; passing 500 returns 501 to 1000, then 1001 to 1200,
                    // then an empty list. OrderBy before Take makes each batch the lowest
                    // remaining ids, so the last element holds the next cursor; AsNoTracking skips
                    // change tracking because the rows are only read.
                    announcement = await context.announcement.Where(c => c.idannouncement > currentMaxId).OrderBy(k => k.idannouncement).AsNoTracking().Take(limitGet).ToListAsync();
                }

            }
            catch (Exception ex)
            {
                // The message template names currentMaxId and limitGet, so the logger records them
                // as properties alongside the exception, identifying which batch failed.
                _log.LogError(ex, "Get_announcement currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }

            // An empty result means either that no row lies beyond currentMaxId or that the query
            // failed and was logged; the return value alone does not tell the two apart.
            return announcement;
        }

        /// <summary>
        /// Get audiofeed
        /// </summary>
        /// <param name="currentMaxId"></param>
        /// <param name="limitGet"></param>
        /// <returns></returns>
        public async Task<List<audiofeed>> Get_audiofeed(int currentMaxId = 0, int limitGet = 500)
        {
            List<audiofeed> audiofeed = new List<audiofeed>();

            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    // Same pattern as Get_announcement, keyed on idaudiofeed; a limitGet of 0
                    // yields an empty list, which a paging loop would read as the end of the
                    // table.
                    audiofeed = await context.audiofeed.Where(c => c.idaudiofeed > currentMaxId).OrderBy(k => k.idaudiofeed).AsNoTracking().Take(limitGet).ToListAsync();
                }

            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_audiofeed currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }

            return audiofeed;
        }

        /// <summary>
        /// Get audiofeedcontent
        /// </summary>
        /// <param name="currentMaxId"></param>
        /// <param name="limitGet"></param>
        /// <returns></returns>
        public async Task<List<audiofeedcontent>> Get_audiofeedcontent(int currentMaxId = 0, int limitGet = 500)
        {
            List<audiofeedcontent> audiofeedcontent = new List<audiofeedcontent>();

            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    // Keyed on idaudiofeedcontent; because the comparison is strict, the row whose
                    // id equals currentMaxId is not returned again, so consecutive batches do not
                    // overlap.
                    audiofeedcontent = await context.audiofeedcontent.Where(c => c.idaudiofeedcontent > currentMaxId).OrderBy(k => k.idaudiofeedcontent).AsNoTracking().Take(limitGet).ToListAsync();
                }

            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_audiofeedcontent currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }

            return audiofeedcontent;
        }

        /// <summary>
        /// Get blacklist
        /// </summary>
        /// <param name="currentMaxId"></param>
        /// <param name="limitGet"></param>
        /// <returns></returns>
        public async Task<List<blacklist>> Get_blacklist(int currentMaxId = 0, int limitGet = 500)
        {
            List<blacklist> blacklist = new List<blacklist>();

            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    // Keyed on idblacklist; gaps in the ids do not matter, since the next cursor
                    // is the last id returned, not currentMaxId plus limitGet.
                    blacklist = await context.blacklist.Where(c => c.idblacklist > currentMaxId).OrderBy(k => k.idblacklist).AsNoTracking().Take(limitGet).ToListAsync();
                }

            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_blacklist currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }

            return blacklist;
        }

        /// <summary>
        /// Get calendar
        /// </summary>
        /// <param name="currentMaxId"></param>
        /// <param name="limitGet"></param>
        /// <returns></returns>
        public async Task<List<calendar>> Get_calendar(int currentMaxId = 0, int limitGet = 500)
        {
            List<calendar> calendar = new List<calendar>();

            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    // Keyed on idcalendar; if fewer than limitGet rows remain, the list is simply
                    // shorter, and a caller can use that to stop without making one more call.
                    calendar = await context.calendar.Where(c => c.idcalendar > currentMaxId).OrderBy(k => k.idcalendar).AsNoTracking().Take(limitGet).ToListAsync();
                }

            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_calendar currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }

            return calendar;
        }

        /// <summary>
        /// Get calendarhours
        /// </summary>
        /// <param name="currentMaxId"></param>
        /// <param name="limitGet"></param>
        /// <returns></returns>
        public async Task<List<calendarhours>> Get_calendarhours(int currentMaxId = 0, int limitGet = 500)
        {
            List<calendarhours> calendarhours = new List<calendarhours>();

            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    // Keyed on idcalendarhours; a row added later with an id below a cursor that
                    // has already passed it is not picked up by later batches of the same walk.
                    calendarhours = await context.calendarhours.Where(c => c.idcalendarhours > currentMaxId).OrderBy(k => k.idcalendarhours).AsNoTracking().Take(limitGet).ToListAsync();
                }

            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_calendarhours currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }

            return calendarhours;
        }

        /// <summary>
        /// Get callcent_ag_dropped_calls
        /// </summary>
        /// <param name="currentMaxId"></param>
        /// <param name="limitGet"></param>
        /// <returns></returns>
        public async Task<List<callcent_ag_dropped_calls>> Get_callcent_ag_dropped_calls(int currentMaxId = 0, int limitGet = 500)
        {
            List<callcent_ag_dropped_calls> callcent_ag_dropped_calls = new List<callcent_ag_dropped_calls>();

            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    // Keyed on idcallcent_ag_dropped_calls; each table has its own cursor, so the
                    // value passed here must come from this table's previous batch.
                    callcent_ag_dropped_calls = await context.callcent_ag_dropped_calls.Where(c => c.idcallcent_ag_dropped_calls > currentMaxId).OrderBy(k => k.idcallcent_ag_dropped_calls).AsNoTracking().Take(limitGet).ToListAsync();
                }

            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_callcent_ag_dropped_calls currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }

            return callcent_ag_dropped_calls;
        }

        /// <summary>
        /// Get callcent_ag_queuestatus
        /// </summary>
        /// <param name="currentMaxId"></param>
        /// <param name="limitGet"></param>
        /// <returns></returns>
        public async Task<List<callcent_ag_queuestatus>> Get_callcent_ag_queuestatus(int currentMaxId = 0, int limitGet = 500)
        {
            List<callcent_ag_queuestatus> callcent_ag_queuestatus = new List<callcent_ag_queuestatus>();

            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    // Keyed on idcallcent_ag_queuestatus; repeating a call with the same
                    // currentMaxId and limitGet returns the same rows unless the table changed in
                    // between.
                    callcent_ag_queuestatus = await context.callcent_ag_queuestatus.Where(c => c.idcallcent_ag_queuestatus > currentMaxId).OrderBy(k => k.idcallcent_ag_queuestatus).AsNoTracking().Take(limitGet).ToListAsync();
                }

            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_callcent_ag_queuestatus currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }

            return callcent_ag_queuestatus;
        }

        /// <summary>
        /// Get callcent_queuecalls
        /// </summary>
        /// <param name="currentMaxId"></param>
        /// <param name="limitGet"></param>
        /// <returns></returns>
        public async Task<List<callcent_queuecalls>> Get_callcent_queuecalls(int currentMaxId = 0, int limitGet = 500)
        {
            List<callcent_queuecalls> callcent_queuecalls = new List<callcent_queuecalls>();

            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    // Keyed on idcallcent_queuecalls; with the default limitGet of 500, a table of
                    // 1,001 rows fills three batches (500, 500, 1), and a caller that stops on an
                    // empty batch makes a fourth call.
                    callcent_queuecalls = await context.callcent_queuecalls.Where(c => c.idcallcent_queuecalls > currentMaxId).OrderBy(k => k.idcallcent_queuecalls).AsNoTracking().Take(limitGet).ToListAsync();
                }

            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_callcent_queuecalls currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }

            return callcent_queuecalls;
        }

        /// <summary>
        /// Get calldetails
        /// </summary>
        /// <param name="currentMaxId"></param>
        /// <param name="limitGet"></param>
        /// <returns></returns>
        public async Task<List<calldetails>> Get_calldetails(int currentMaxId = 0, int limitGet = 500)
        {
            List<calldetails> calldetails = new List<calldetails>();

            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    // Keyed on idcalldetail, singular unlike the table's plural name; the cursor
                    // passed back must be the idcalldetail of the last row returned.
                    calldetails = await context.calldetails.Where(c => c.idcalldetail > currentMaxId).OrderBy(k => k.idcalldetail).AsNoTracking().Take(limitGet).ToListAsync();
                }

            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_calldetails currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }

            return calldetails;
        }

        /// <summary>
        /// Get callhistory3
        /// </summary>
        /// <param name="currentMaxId"></param>
        /// <param name="limitGet"></param>
        /// <returns></returns>
        public async Task<List<callhistory3>> Get_callhistory3(int currentMaxId = 0, int limitGet = 500)
        {
            List<callhistory3> callhistory3 = new List<callhistory3>();

            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    callhistory3 = await context.callhistory3.Where(c => c.idcallhistory3 > currentMaxId).OrderBy(k => k.idcallhistory3).AsNoTracking().Take(limitGet).ToListAsync();
                }

            }
            catch (Exception ex)
            {
                // The method name in the template tells which table's batch failed, since every
                // reader logs the same two arguments.
                _log.LogError(ex, "Get_callhistory3 currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }

            return callhistory3;
        }

        /// <summary>
        /// Get chat_conversation
        /// </summary>
        /// <param name="currentMaxId"></param>
        /// <param name="limitGet"></param>
        /// <returns></returns>
        public async Task<List<chat_conversation>> Get_chat_conversation(int currentMaxId = 0, int limitGet = 500)
        {
            List<chat_conversation> chat_conversation = new List<chat_conversation>();

            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    // Keyed on a column named just id rather than one carrying the table name; the
                    // paging rule is otherwise the same.
                    chat_conversation = await context.chat_conversation.Where(c => c.id > currentMaxId).OrderBy(k => k.id).AsNoTracking().Take(limitGet).ToListAsync();
                }

            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_chat_conversation currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }

            return chat_conversation;
        }

        /// <summary>
        /// Get chat_conversation_member
        /// </summary>
        /// <param name="currentMaxId"></param>
        /// <param name="limitGet"></param>
        /// <returns></returns>
        public async Task<List<chat_conversation_member>> Get_chat_conversation_member(int currentMaxId = 0, int limitGet = 500)
        {
            List<chat_conversation_member> chat_conversation_member = new List<chat_conversation_member>();

            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    // Also keyed on a plain id column, so its cursor is that id of the last
                    // chat_conversation_member row returned.
                    chat_conversation_member = await context.chat_conversation_member.Where(c => c.id > currentMaxId).OrderBy(k => k.id).AsNoTracking().Take(limitGet).ToListAsync();
                }

            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_chat_conversation_member currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }

            return chat_conversation_member;
        }

        /// <summary>
        /// Get chat_dest2chat_mess
        /// </summary>
        /// <param name="currentMaxId"></param>
        /// <param name="limitGet"></param>
        /// <returns></returns>
        public async Task<List<chat_dest2chat_mess>> Get_chat_dest2chat_mess(int currentMaxId = 0, int limitGet = 500)
        {
            List<chat_dest2chat_mess> chat_dest2chat_mess = new List<chat_dest2chat_mess>();

            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    // Keyed on id_chat_dest2chat_mess, with an underscore after id, unlike the
                    // callcent and calendar tables.
                    chat_dest2chat_mess = await context.chat_dest2chat_mess.Where(c => c.id_chat_dest2chat_mess > currentMaxId).OrderBy(k => k.id_chat_dest2chat_mess).AsNoTracking().Take(limitGet).ToListAsync();
                }

            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_chat_dest2chat_mess currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }

            return chat_dest2chat_mess;
        }

        /// <summary>
        /// Get chat_history_mess
        /// </summary>
        /// <param name="currentMaxId"></param>
        /// <param name="limitGet"></param>
        /// <returns></returns>
        public async Task<List<chat_history_mess>> Get_chat_history_mess(int currentMaxId = 0, int limitGet = 500)
        {
            List<chat_history_mess> chat_history_mess = new List<chat_history_mess>();

            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    // Keyed on id_chat_history, which does not repeat the full table name
                    // chat_history_mess.
                    chat_history_mess = await context.chat_history_mess.Where(c => c.id_chat_history > currentMaxId).OrderBy(k => k.id_chat_history).AsNoTracking().Take(limitGet).ToListAsync();
                }

            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_chat_history_mess currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }

            return chat_history_mess;
        }

        /// <summary>
        /// Get chat_message
        /// </summary>
        /// <param name="currentMaxId"></param>
        /// <param name="limitGet"></param>
        /// <returns></returns>
        public async Task<List<chat_message>> Get_chat_message(int currentMaxId = 0, int limitGet = 500)
        {
            List<chat_message> chat_message = new List<chat_message>();

            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    // Keyed on id_message; the same strict greater-than and ascending order apply.
                    chat_message = await context.chat_message.Where(c => c.id_message > currentMaxId).OrderBy(k => k.id_message).AsNoTracking().Take(limitGet).ToListAsync();
                }

            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_chat_message currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }

            return chat_message;
        }

        /// <summary>
        /// Get chat_participant
        /// </summary>
        /// <param name="currentMaxId"></param>
        /// <param name="limitGet"></param>
        /// <returns></returns>
        public async Task<List<chat_participant>> Get_chat_participant(int currentMaxId = 0, int limitGet = 500)
        {
            List<chat_participant> chat_participant = new List<chat_participant>();

            try
            {
                using (var context = new PostgreSqlContext(GetPostgreSqlContextOptions()))
                {
                    // Keyed on id_participant; as in every reader here, the rows come back
                    // detached from a context that is already disposed, so changes made to them
                    // are not saved through it.
                    chat_participant = await context.chat_participant.Where(c => c.id_participant > currentMaxId).OrderBy(k => k.id_participant).AsNoTracking().Take(limitGet).ToListAsync();
                }

            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Get_chat_participant currentMaxId={currentMaxId}, limitGet={limitGet}", currentMaxId, limitGet);
            }

            // Returns the batch, or the empty list set at the start if the query failed.
            return chat_participant;
        }
    }
}
