/*
 * Defines the Entity Framework Core session for the relay's database: one DbSet property per
 * table, a composite key for eventmessage, and options (provider and connection) supplied entirely
 * by whoever constructs it. Queries and saves through these sets share the context's change
 * tracker, so entities loaded from different sets and then modified are written together by a
 * single SaveChanges call.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using RelayServices.Data.Models;

namespace RelayServicesHost
{
    /// <summary>
    /// Each instance tracks the entities it loads and is not meant for concurrent use, so parallel
    /// work needs a separate context per operation or scope.
    /// </summary>
    public class PostgreSqlContext : DbContext
    {
        /// <summary>
        /// Provider and connection string come only from the options passed in, since OnConfiguring
        /// is not overridden; a context built without them has no database to talk to. The generic
        /// options type lets a dependency container tell this context's options apart from another
        /// context's.
        /// </summary>
        public PostgreSqlContext(DbContextOptions<PostgreSqlContext> options) : base(options) { }
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // The key is the pair (eventid, language), so one event can carry one message per
            // language. The order in the anonymous object is the key order, so Find must be called
            // as eventmessage.Find(eventid, language), and tracking two instances with the same
            // pair throws.
            modelBuilder.Entity<eventmessage>().HasKey(em => new { em.eventid, em.language });
        }
        /// <summary>
        /// By EF Core convention each table name comes from its DbSet property name, so renaming a
        /// property here retargets the table unless the model class overrides it. Every entity
        /// other than eventmessage must get its key from convention (a property named id or
        /// &lt;type&gt;id) or from attributes on the model class, or building the model fails.
        /// </summary>
        public DbSet<announcement> announcement { get; set; }
        public DbSet<audiofeed> audiofeed { get; set; }
        public DbSet<audiofeedcontent> audiofeedcontent { get; set; }
        public DbSet<blacklist> blacklist { get; set; }
        public DbSet<calendar> calendar { get; set; }
        public DbSet<calendarhours> calendarhours { get; set; }
        /// <summary>
        /// Several property names keep underscores and prefixes exactly as the tables use them;
        /// they are matched to tables by these exact strings, so they must stay spelled as they
        /// are.
        /// </summary>
        public DbSet<callcent_ag_dropped_calls> callcent_ag_dropped_calls { get; set; }
        public DbSet<callcent_ag_queuestatus> callcent_ag_queuestatus { get; set; }
        public DbSet<callcent_queuecalls> callcent_queuecalls { get; set; }
        public DbSet<calldetails> calldetails { get; set; }
        public DbSet<callhistory3> callhistory3 { get; set; }
        public DbSet<chat_conversation> chat_conversation { get; set; }
        public DbSet<chat_conversation_member> chat_conversation_member { get; set; }
        public DbSet<chat_dest2chat_mess> chat_dest2chat_mess { get; set; }
        public DbSet<chat_history_mess> chat_history_mess { get; set; }
        public DbSet<chat_message> chat_message { get; set; }
        public DbSet<chat_participant> chat_participant { get; set; }
        public DbSet<chat_results> chat_results { get; set; }
        public DbSet<cl_calls> cl_calls { get; set; }
        public DbSet<cl_participants> cl_participants { get; set; }
        public DbSet<cl_party_info> cl_party_info { get; set; }
        public DbSet<cl_segments> cl_segments { get; set; }
        public DbSet<codec> codec { get; set; }
        public DbSet<codec2gateway> codec2gateway { get; set; }
        public DbSet<conferenceplaceextension> conferenceplaceextension { get; set; }
        public DbSet<conferenceplaceproperties> conferenceplaceproperties { get; set; }
        public DbSet<devinfo> devinfo { get; set; }
        public DbSet<dn> dn { get; set; }
        public DbSet<dngrp> dngrp { get; set; }
        public DbSet<dnprop> dnprop { get; set; }
        public DbSet<dnrange2rule> dnrange2rule { get; set; }
        public DbSet<eventlog> eventlog { get; set; }
        /// <summary>
        /// Keyed by the composite defined in OnModelCreating rather than by convention, so a query
        /// filtering on eventid alone can return several rows, one per language.
        /// </summary>
        public DbSet<eventmessage> eventmessage { get; set; }
        public DbSet<extblf> extblf { get; set; }
        public DbSet<extdevice> extdevice { get; set; }
        public DbSet<extension> extension { get; set; }
        public DbSet<extensionforward> extensionforward { get; set; }
        public DbSet<extensionrule2profile> extensionrule2profile { get; set; }
        public DbSet<externalline> externalline { get; set; }
        public DbSet<faxextension> faxextension { get; set; }
        public DbSet<fwdprofile> fwdprofile { get; set; }
        public DbSet<gateway> gateway { get; set; }
        public DbSet<gatewaytplvalue> gatewaytplvalue { get; set; }
        public DbSet<grp> grp { get; set; }
        public DbSet<grpprop> grpprop { get; set; }
        public DbSet<gwpar> gwpar { get; set; }
        public DbSet<gwpar2gateway> gwpar2gateway { get; set; }
        public DbSet<gwpar2parvalue> gwpar2parvalue { get; set; }
        public DbSet<gwparvalue> gwparvalue { get; set; }
        public DbSet<holiday> holiday { get; set; }
        public DbSet<inboundrule> inboundrule { get; set; }
        public DbSet<ivr> ivr { get; set; }
        public DbSet<ivrmenuitem> ivrmenuitem { get; set; }
        public DbSet<meetingsession> meetingsession { get; set; }
        public DbSet<myphone_callhistory_v14> myphone_callhistory_v14 { get; set; }
        public DbSet<outboundroute> outboundroute { get; set; }
        public DbSet<outboundrule> outboundrule { get; set; }
        public DbSet<parameter> parameter { get; set; }
        public DbSet<parkextension> parkextension { get; set; }
        public DbSet<phonebook> phonebook { get; set; }
        public DbSet<phonedevice> phonedevice { get; set; }
        public DbSet<prompt> prompt { get; set; }
        public DbSet<promptlang> promptlang { get; set; }
        public DbSet<provider> provider { get; set; }
        public DbSet<prstorage> prstorage { get; set; }
        public DbSet<queue> queue { get; set; }
        public DbSet<queue2dn> queue2dn { get; set; }
        public DbSet<queue2managerdn> queue2managerdn { get; set; }
        public DbSet<recording_participant> recording_participant { get; set; }
        public DbSet<recordings> recordings { get; set; }
        public DbSet<ringgroup> ringgroup { get; set; }
        public DbSet<ringgroup2dn> ringgroup2dn { get; set; }
        public DbSet<routepoint> routepoint { get; set; }
        public DbSet<rule2grp> rule2grp { get; set; }
        public DbSet<rule2line> rule2line { get; set; }
        public DbSet<rulecalltype> rulecalltype { get; set; }
        public DbSet<rulecondition> rulecondition { get; set; }
        public DbSet<rulehours> rulehours { get; set; }
        public DbSet<s_push> s_push { get; set; }
        public DbSet<s_qcallback> s_qcallback { get; set; }
        public DbSet<s_reporterconfig> s_reporterconfig { get; set; }
        public DbSet<s_reportrequest> s_reportrequest { get; set; }
        public DbSet<s_sbc> s_sbc { get; set; }
        public DbSet<s_scheduledconf> s_scheduledconf { get; set; }
        public DbSet<s_wakeupcalls> s_wakeupcalls { get; set; }
        public DbSet<s_wmqueue> s_wmqueue { get; set; }
        public DbSet<specialmenu> specialmenu { get; set; }
        public DbSet<tenant> tenant { get; set; }
        public DbSet<tenantprop> tenantprop { get; set; }
        public DbSet<users> users { get; set; }
        public DbSet<voicemail> voicemail { get; set; }
    }
}
