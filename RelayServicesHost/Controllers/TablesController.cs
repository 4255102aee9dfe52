/*
 * Serves read-only HTTP GET endpoints under api/tables, one per table model, each answering with a
 * JSON list of that model's rows. Every action takes the same path. It first reads the injected
 * licensing object's BadLicenseKey flag and stops with 401 and a fixed message when the flag is
 * set. Otherwise it passes its two route integers unchanged to the matching IApiMethods call, then
 * answers 200 with the rows or 404 when none came back. The injected services and constants are
 * the only shared state, and no action needs another to have run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using RelayServices.Data.Models;
using Microsoft.Extensions.Configuration;
using Microsoft.Azure.ServiceBus;
using Newtonsoft.Json;
using VoIPToys.Common;
using LanvoLix.Licensing;

namespace RelayServicesHost.Controllers
{
	//AUTO-GENERATED: Controller for all tables start here. You can copy this entire Tables.Controller.cs and rename it DbXXXController.cs, replace all the instances of Tables with XXX to expose your own endpoints URLs.
	[ApiController, Route("api/tables")]
	[ApiExplorerSettings(GroupName = "Tables from CDR")]
	[Produces("application/json")]
	public class TablesController : ControllerBase
	{
		private readonly ILogger _log;
		/// <summary>
		/// Source of every row list. Each action calls exactly one Get_ member on it and reads the
		/// Result member of what comes back, so how currentMaxId and limitGet are applied to the
		/// rows is decided there, not in this controller.
		/// </summary>
		private readonly IApiMethods _apiMethods;
		/// <summary>
		/// Consulted at the top of every action. When BadLicenseKey is true the request ends with
		/// 401 before _apiMethods is touched, so no data is read for that request.
		/// </summary>
		private readonly ILicensing _licensing;
		static HttpClient httpClient = new HttpClient();
		const string BADKEY = "HTTP ERROR 403 Forbidden: License key did not pass verification";
		/// <summary>
		/// Body text sent with every 401 from the license gate, so clients receive this string as
		/// the response content alongside the Unauthorized status.
		/// </summary>
		const string BADKEYERROR = "The Relay is either not registered or the license key did not pass verification";
		/// <summary>
		/// ASP.NET Core creates controllers per request by default, so these fields hold whatever
		/// instances the dependency injection container resolves for that request.
		/// </summary>
		public TablesController(ILogger<V1Controller> logger, IApiMethods apiMethods, ILicensing licensing)
		{
			_log = logger;
			// Keeping the data service in a field lets every action share one delegate target
			// instead of resolving it per call.
			_apiMethods = apiMethods;
			_licensing = licensing;
		}

		// GET: Tables from CDR/announcement/1
		[HttpGet("announcement/"), HttpGet("announcement/{currentMaxId}"), HttpGet("announcement/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.announcement>> Get_announcement(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		// The license gate runs before any data access. With BadLicenseKey set, GET
		// api/tables/announcement returns 401 carrying BADKEYERROR and Get_announcement is never
		// called.
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// Route binding fills the two integers. api/tables/announcement gives (0, 500),
			// announcement/120 gives (120, 500), and announcement/120/50 gives (120, 50). A
			// non-numeric segment fails binding, and the ApiController attribute answers 400
			// before this line runs.
			var returned = _apiMethods.Get_announcement(currentMaxId, limitGet);
			// Count() is the LINQ extension over the Result sequence. A zero count yields 404
			// rather than an empty array, while one or more rows go back as a 200 JSON list.
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/audiofeed/1
		[HttpGet("audiofeed/"), HttpGet("audiofeed/{currentMaxId}"), HttpGet("audiofeed/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.audiofeed>> Get_audiofeed(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		// The flag is read on every request rather than cached in this controller, so whatever
		// ILicensing reports at that moment decides between 401 and the data call.
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// GET api/tables/audiofeed/40/100 arrives here as Get_audiofeed(40, 100). The
			// controller forwards both values without clamping or checking them.
			var returned = _apiMethods.Get_audiofeed(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/audiofeedcontent/1
		[HttpGet("audiofeedcontent/"), HttpGet("audiofeedcontent/{currentMaxId}"), HttpGet("audiofeedcontent/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.audiofeedcontent>> Get_audiofeedcontent(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// Omitting only the limit segment, as in audiofeedcontent/75, keeps the default 500,
			// so the call becomes Get_audiofeedcontent(75, 500).
			var returned = _apiMethods.Get_audiofeedcontent(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/blacklist/1
		[HttpGet("blacklist/"), HttpGet("blacklist/{currentMaxId}"), HttpGet("blacklist/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.blacklist>> Get_blacklist(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// Negative segments bind as ordinary Int32 values. blacklist/-1/10 reaches
			// Get_blacklist(-1, 10) unchanged, leaving any range handling to the data layer.
			var returned = _apiMethods.Get_blacklist(currentMaxId, limitGet);
			// Only a non-empty Result produces 200. If Get_blacklist returns no rows, the client
			// receives 404 instead of an empty JSON array.
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/calendar/1
		[HttpGet("calendar/"), HttpGet("calendar/{currentMaxId}"), HttpGet("calendar/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.calendar>> Get_calendar(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// A segment too large for Int32, such as calendar/3000000000, fails binding, so the
			// ApiController attribute answers 400 and this call never happens. calendar/9/90
			// reaches Get_calendar(9, 90).
			var returned = _apiMethods.Get_calendar(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/calendarhours/1
		[HttpGet("calendarhours/"), HttpGet("calendarhours/{currentMaxId}"), HttpGet("calendarhours/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.calendarhours>> Get_calendarhours(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// calendarhours/0/25 requests Get_calendarhours(0, 25), the same first value the bare
			// calendarhours/ route uses by default but with a limit of 25 instead of 500.
			var returned = _apiMethods.Get_calendarhours(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/callcent_ag_dropped_calls/1
		[HttpGet("callcent_ag_dropped_calls/"), HttpGet("callcent_ag_dropped_calls/{currentMaxId}"), HttpGet("callcent_ag_dropped_calls/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.callcent_ag_dropped_calls>> Get_callcent_ag_dropped_calls(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// A zero limit is forwarded as is. callcent_ag_dropped_calls/10/0 calls
			// Get_callcent_ag_dropped_calls(10, 0), and whatever that returns alone decides
			// between 200 and 404.
			var returned = _apiMethods.Get_callcent_ag_dropped_calls(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/callcent_ag_queuestatus/1
		[HttpGet("callcent_ag_queuestatus/"), HttpGet("callcent_ag_queuestatus/{currentMaxId}"), HttpGet("callcent_ag_queuestatus/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.callcent_ag_queuestatus>> Get_callcent_ag_queuestatus(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// On success the Result collection is written as JSON, as the class-level Produces
			// attribute declares. Here its elements are callcent_ag_queuestatus rows, e.g. from
			// callcent_ag_queuestatus/60/30 forwarded as (60, 30).
			var returned = _apiMethods.Get_callcent_ag_queuestatus(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/callcent_queuecalls/1
		[HttpGet("callcent_queuecalls/"), HttpGet("callcent_queuecalls/{currentMaxId}"), HttpGet("callcent_queuecalls/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.callcent_queuecalls>> Get_callcent_queuecalls(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// callcent_queuecalls/500 forwards (500, 500). The first 500 is the route value and
			// the second is the default limit: two separate parameters that happen to be equal.
			var returned = _apiMethods.Get_callcent_queuecalls(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/calldetails/1
		[HttpGet("calldetails/"), HttpGet("calldetails/{currentMaxId}"), HttpGet("calldetails/{currentMaxId}/{limitGet}"), ApiExplorerSettings(IgnoreApi = true)]
		public ActionResult<List<RelayServices.Data.Models.calldetails>> Get_calldetails(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		// This action carries ApiExplorerSettings(IgnoreApi = true), so it is left out of
		// generated API descriptions. Its three routes still answer, and this license gate still
		// applies to them.
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// calldetails/200/20 forwards (200, 20) to Get_calldetails. Being hidden affects only
			// API descriptions, not binding or the 200/404 choice below.
			var returned = _apiMethods.Get_calldetails(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/callhistory3/1
		[HttpGet("callhistory3/"), HttpGet("callhistory3/{currentMaxId}"), HttpGet("callhistory3/{currentMaxId}/{limitGet}"), ApiExplorerSettings(IgnoreApi = true)]
		public ActionResult<List<RelayServices.Data.Models.callhistory3>> Get_callhistory3(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		// Like calldetails, this action is excluded from API descriptions through IgnoreApi.
		// Requests that reach it are still rejected with 401 while BadLicenseKey is true.
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// callhistory3/ alone uses both defaults, giving Get_callhistory3(0, 500).
			// callhistory3/80 gives (80, 500).
			var returned = _apiMethods.Get_callhistory3(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/chat_conversation/1
		[HttpGet("chat_conversation/"), HttpGet("chat_conversation/{currentMaxId}"), HttpGet("chat_conversation/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.chat_conversation>> Get_chat_conversation(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// chat_conversation/15 binds currentMaxId 15 and keeps limitGet at 500 before calling
			// Get_chat_conversation.
			var returned = _apiMethods.Get_chat_conversation(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/chat_conversation_member/1
		[HttpGet("chat_conversation_member/"), HttpGet("chat_conversation_member/{currentMaxId}"), HttpGet("chat_conversation_member/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.chat_conversation_member>> Get_chat_conversation_member(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// Three route templates map onto this one method. chat_conversation_member/,
			// chat_conversation_member/8 and chat_conversation_member/8/30 land here as (0, 500),
			// (8, 500) and (8, 30).
			var returned = _apiMethods.Get_chat_conversation_member(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/chat_dest2chat_mess/1
		[HttpGet("chat_dest2chat_mess/"), HttpGet("chat_dest2chat_mess/{currentMaxId}"), HttpGet("chat_dest2chat_mess/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.chat_dest2chat_mess>> Get_chat_dest2chat_mess(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// chat_dest2chat_mess/1/1 asks Get_chat_dest2chat_mess for (1, 1). A single returned
			// row is enough for the count test below to choose 200.
			var returned = _apiMethods.Get_chat_dest2chat_mess(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/chat_history_mess/1
		[HttpGet("chat_history_mess/"), HttpGet("chat_history_mess/{currentMaxId}"), HttpGet("chat_history_mess/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.chat_history_mess>> Get_chat_history_mess(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// The Result member is read here and read again on the next line when rows exist, so
			// the count and the response body both come from the same returned object.
			var returned = _apiMethods.Get_chat_history_mess(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/chat_message/1
		[HttpGet("chat_message/"), HttpGet("chat_message/{currentMaxId}"), HttpGet("chat_message/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.chat_message>> Get_chat_message(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// chat_message/250/100 becomes Get_chat_message(250, 100). The controller derives no
			// follow-up value from the rows it returns, so the caller decides what to send next.
			var returned = _apiMethods.Get_chat_message(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/chat_participant/1
		[HttpGet("chat_participant/"), HttpGet("chat_participant/{currentMaxId}"), HttpGet("chat_participant/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.chat_participant>> Get_chat_participant(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// chat_participant/7/0 passes a zero limit straight through. If Get_chat_participant
			// yields nothing for it, the response is 404.
			var returned = _apiMethods.Get_chat_participant(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/chat_results/1
		[HttpGet("chat_results/"), HttpGet("chat_results/{currentMaxId}"), HttpGet("chat_results/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.chat_results>> Get_chat_results(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// chat_results/3 reaches Get_chat_results(3, 500) once the license flag is clear.
			var returned = _apiMethods.Get_chat_results(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/cl_calls/1
		[HttpGet("cl_calls/"), HttpGet("cl_calls/{currentMaxId}"), HttpGet("cl_calls/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.cl_calls>> cl_calls(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		// This action method is named cl_calls, without the Get_ prefix its siblings use. Routing
		// relies on the HttpGet templates, so the URLs stay api/tables/cl_calls/... whatever the
		// method is called.
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// The data member keeps the Get_ prefix and receives the bound pair unchanged, for
			// example (90, 45) from cl_calls/90/45.
			var returned = _apiMethods.Get_cl_calls(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/cl_participants/1
		[HttpGet("cl_participants/"), HttpGet("cl_participants/{currentMaxId}"), HttpGet("cl_participants/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.cl_participants>> Get_cl_participants(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// cl_participants/12/60 forwards (12, 60) to Get_cl_participants, and an empty answer
			// turns into 404.
			var returned = _apiMethods.Get_cl_participants(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/cl_party_info/1
		[HttpGet("cl_party_info/"), HttpGet("cl_party_info/{currentMaxId}"), HttpGet("cl_party_info/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.cl_party_info>> Get_cl_party_info(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// cl_party_info/ with no segments uses the defaults 0 and 500 for Get_cl_party_info.
			var returned = _apiMethods.Get_cl_party_info(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/cl_segments/1
		[HttpGet("cl_segments/"), HttpGet("cl_segments/{currentMaxId}"), HttpGet("cl_segments/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.cl_segments>> Get_cl_segments(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// cl_segments/33 becomes Get_cl_segments(33, 500). Only the first segment was
			// supplied, so the limit falls back to its default.
			var returned = _apiMethods.Get_cl_segments(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/codec/1
		[HttpGet("codec/"), HttpGet("codec/{currentMaxId}"), HttpGet("codec/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.codec>> Get_codec(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// codec/2/2 calls Get_codec(2, 2). Two returned rows give 200 with a two-element
			// array, and none gives 404.
			var returned = _apiMethods.Get_codec(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/codec2gateway/1
		[HttpGet("codec2gateway/"), HttpGet("codec2gateway/{currentMaxId}"), HttpGet("codec2gateway/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.codec2gateway>> Get_codec2gateway(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// codec2gateway/-5 still binds, giving Get_codec2gateway(-5, 500). The controller
			// applies no lower bound.
			var returned = _apiMethods.Get_codec2gateway(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/conferenceplaceextension/1
		[HttpGet("conferenceplaceextension/"), HttpGet("conferenceplaceextension/{currentMaxId}"), HttpGet("conferenceplaceextension/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.conferenceplaceextension>> Get_conferenceplaceextension(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// conferenceplaceextension/100/10 forwards (100, 10) after the license check passes.
			var returned = _apiMethods.Get_conferenceplaceextension(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/conferenceplaceproperties/1
		[HttpGet("conferenceplaceproperties/"), HttpGet("conferenceplaceproperties/{currentMaxId}"), HttpGet("conferenceplaceproperties/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.conferenceplaceproperties>> Get_conferenceplaceproperties(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// conferenceplaceproperties/ alone uses (0, 500), the parameter defaults declared on
			// the method.
			var returned = _apiMethods.Get_conferenceplaceproperties(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/devinfo/1
		[HttpGet("devinfo/"), HttpGet("devinfo/{currentMaxId}"), HttpGet("devinfo/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.devinfo>> Get_devinfo(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// devinfo/64/32 reaches Get_devinfo(64, 32), and the 200/404 decision rests only on
			// whether that call yields rows.
			var returned = _apiMethods.Get_devinfo(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/dn/1
		[HttpGet("dn/"), HttpGet("dn/{currentMaxId}"), HttpGet("dn/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.dn>> Get_dn(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// dn/1000 becomes Get_dn(1000, 500).
			var returned = _apiMethods.Get_dn(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/dngrp/1
		[HttpGet("dngrp/"), HttpGet("dngrp/{currentMaxId}"), HttpGet("dngrp/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.dngrp>> Get_dngrp(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// dngrp/5/5 forwards (5, 5) to Get_dngrp.
			var returned = _apiMethods.Get_dngrp(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/dnprop/1
		[HttpGet("dnprop/"), HttpGet("dnprop/{currentMaxId}"), HttpGet("dnprop/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.dnprop>> Get_dnprop(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// dnprop/0/1000 asks for (0, 1000). The controller places no ceiling on limitGet, so
			// the size of the answer depends entirely on Get_dnprop.
			var returned = _apiMethods.Get_dnprop(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/dnrange2rule/1
		[HttpGet("dnrange2rule/"), HttpGet("dnrange2rule/{currentMaxId}"), HttpGet("dnrange2rule/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.dnrange2rule>> Get_dnrange2rule(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// dnrange2rule/ uses both defaults, (0, 500).
			var returned = _apiMethods.Get_dnrange2rule(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/eventlog/1
		[HttpGet("eventlog/"), HttpGet("eventlog/{currentMaxId}"), HttpGet("eventlog/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.eventlog>> Get_eventlog(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// eventlog/300/50 reaches Get_eventlog(300, 50).
			var returned = _apiMethods.Get_eventlog(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/eventmessage/
		[HttpGet("eventmessage/")]
		public ActionResult<List<RelayServices.Data.Models.eventmessage>> Get_eventmessage()
		{
		// This action differs from every sibling. It has a single route with no segments and no
		// parameters, so nothing is bound and the license check is the only step before the data
		// call.
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// Get_eventmessage takes no arguments, so every permitted request sends the data layer
			// the same call. A path such as eventmessage/5 matches no template here and gets the
			// framework's 404.
			var returned = _apiMethods.Get_eventmessage();
			// An empty Result still maps to 404 here, just as in the paged actions.
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/extblf/1
		[HttpGet("extblf/"), HttpGet("extblf/{currentMaxId}"), HttpGet("extblf/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.extblf>> Get_extblf(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// extblf/20 becomes Get_extblf(20, 500).
			var returned = _apiMethods.Get_extblf(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/extdevice/1
		[HttpGet("extdevice/"), HttpGet("extdevice/{currentMaxId}"), HttpGet("extdevice/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.extdevice>> Get_extdevice(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// extdevice/8/16 forwards (8, 16) to Get_extdevice.
			var returned = _apiMethods.Get_extdevice(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/extension/1
		[HttpGet("extension/"), HttpGet("extension/{currentMaxId}"), HttpGet("extension/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.extension>> Get_extension(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// extension/0/250 reaches Get_extension(0, 250).
			var returned = _apiMethods.Get_extension(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/extensionforward/1
		[HttpGet("extensionforward/"), HttpGet("extensionforward/{currentMaxId}"), HttpGet("extensionforward/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.extensionforward>> Get_extensionforward(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// extensionforward/ alone forwards the defaults (0, 500).
			var returned = _apiMethods.Get_extensionforward(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/extensionrule2profile/1
		[HttpGet("extensionrule2profile/"), HttpGet("extensionrule2profile/{currentMaxId}"), HttpGet("extensionrule2profile/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.extensionrule2profile>> Get_extensionrule2profile(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// extensionrule2profile/77/7 gives (77, 7).
			var returned = _apiMethods.Get_extensionrule2profile(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/externalline/1
		[HttpGet("externalline/"), HttpGet("externalline/{currentMaxId}"), HttpGet("externalline/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.externalline>> Get_externalline(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// externalline/4 becomes Get_externalline(4, 500).
			var returned = _apiMethods.Get_externalline(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/faxextension/1
		[HttpGet("faxextension/"), HttpGet("faxextension/{currentMaxId}"), HttpGet("faxextension/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.faxextension>> Get_faxextension(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// faxextension/9/3 forwards (9, 3).
			var returned = _apiMethods.Get_faxextension(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/fwdprofile/1
		[HttpGet("fwdprofile/"), HttpGet("fwdprofile/{currentMaxId}"), HttpGet("fwdprofile/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.fwdprofile>> Get_fwdprofile(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// fwdprofile/ uses the defaults (0, 500).
			var returned = _apiMethods.Get_fwdprofile(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/gateway/1
		[HttpGet("gateway/"), HttpGet("gateway/{currentMaxId}"), HttpGet("gateway/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.gateway>> Get_gateway(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// gateway/11/22 reaches Get_gateway(11, 22).
			var returned = _apiMethods.Get_gateway(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/gatewaytplvalue/1
		[HttpGet("gatewaytplvalue/"), HttpGet("gatewaytplvalue/{currentMaxId}"), HttpGet("gatewaytplvalue/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.gatewaytplvalue>> Get_gatewaytplvalue(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// gatewaytplvalue/50 becomes (50, 500).
			var returned = _apiMethods.Get_gatewaytplvalue(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/grp/1
		[HttpGet("grp/"), HttpGet("grp/{currentMaxId}"), HttpGet("grp/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.grp>> Get_grp(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// grp/1/10 forwards (1, 10) to Get_grp.
			var returned = _apiMethods.Get_grp(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/grpprop/1
		[HttpGet("grpprop/"), HttpGet("grpprop/{currentMaxId}"), HttpGet("grpprop/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.grpprop>> Get_grpprop(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// grpprop/ uses (0, 500).
			var returned = _apiMethods.Get_grpprop(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/gwpar/1
		[HttpGet("gwpar/"), HttpGet("gwpar/{currentMaxId}"), HttpGet("gwpar/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.gwpar>> Get_gwpar(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// gwpar/6/12 reaches Get_gwpar(6, 12).
			var returned = _apiMethods.Get_gwpar(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/gwpar2gateway/1
		[HttpGet("gwpar2gateway/"), HttpGet("gwpar2gateway/{currentMaxId}"), HttpGet("gwpar2gateway/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.gwpar2gateway>> Get_gwpar2gateway(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// gwpar2gateway/30 becomes (30, 500).
			var returned = _apiMethods.Get_gwpar2gateway(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/gwpar2parvalue/1
		[HttpGet("gwpar2parvalue/"), HttpGet("gwpar2parvalue/{currentMaxId}"), HttpGet("gwpar2parvalue/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.gwpar2parvalue>> Get_gwpar2parvalue(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// gwpar2parvalue/0/5 forwards (0, 5).
			var returned = _apiMethods.Get_gwpar2parvalue(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/gwparvalue/1
		[HttpGet("gwparvalue/"), HttpGet("gwparvalue/{currentMaxId}"), HttpGet("gwparvalue/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.gwparvalue>> Get_gwparvalue(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// gwparvalue/ uses (0, 500).
			var returned = _apiMethods.Get_gwparvalue(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/holiday/1
		[HttpGet("holiday/"), HttpGet("holiday/{currentMaxId}"), HttpGet("holiday/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.holiday>> Get_holiday(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// holiday/40/30 reaches Get_holiday(40, 30).
			var returned = _apiMethods.Get_holiday(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/inboundrule/1
		[HttpGet("inboundrule/"), HttpGet("inboundrule/{currentMaxId}"), HttpGet("inboundrule/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.inboundrule>> Get_inboundrule(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// inboundrule/18 becomes Get_inboundrule(18, 500).
			var returned = _apiMethods.Get_inboundrule(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/ivr/1
		[HttpGet("ivr/"), HttpGet("ivr/{currentMaxId}"), HttpGet("ivr/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.ivr>> Get_ivr(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// ivr/2/50 forwards (2, 50).
			var returned = _apiMethods.Get_ivr(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/ivrmenuitem/1
		[HttpGet("ivrmenuitem/"), HttpGet("ivrmenuitem/{currentMaxId}"), HttpGet("ivrmenuitem/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.ivrmenuitem>> Get_ivrmenuitem(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// ivrmenuitem/ uses (0, 500).
			var returned = _apiMethods.Get_ivrmenuitem(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/meetingsession/1
		[HttpGet("meetingsession/"), HttpGet("meetingsession/{currentMaxId}"), HttpGet("meetingsession/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.meetingsession>> Get_meetingsession(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// meetingsession/123/45 reaches Get_meetingsession(123, 45).
			var returned = _apiMethods.Get_meetingsession(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/myphone_callhistory_v14/1
		[HttpGet("myphone_callhistory_v14/"), HttpGet("myphone_callhistory_v14/{currentMaxId}"), HttpGet("myphone_callhistory_v14/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.myphone_callhistory_v14>> Get_myphone_callhistory_v14(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		// Unlike the callhistory3 action, this one has no IgnoreApi setting, so it appears in API
		// descriptions. It is still gated by the same license flag.
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// myphone_callhistory_v14/1000/100 becomes Get_myphone_callhistory_v14(1000, 100).
			var returned = _apiMethods.Get_myphone_callhistory_v14(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/outboundroute/1
		[HttpGet("outboundroute/"), HttpGet("outboundroute/{currentMaxId}"), HttpGet("outboundroute/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.outboundroute>> Get_outboundroute(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// outboundroute/3 becomes (3, 500).
			var returned = _apiMethods.Get_outboundroute(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/outboundrule/1
		[HttpGet("outboundrule/"), HttpGet("outboundrule/{currentMaxId}"), HttpGet("outboundrule/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.outboundrule>> Get_outboundrule(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// outboundrule/3/3 forwards (3, 3).
			var returned = _apiMethods.Get_outboundrule(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/parameter/1
		[HttpGet("parameter/"), HttpGet("parameter/{currentMaxId}"), HttpGet("parameter/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.parameter>> Get_parameter(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// parameter/ uses (0, 500).
			var returned = _apiMethods.Get_parameter(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/parkextension/1
		[HttpGet("parkextension/"), HttpGet("parkextension/{currentMaxId}"), HttpGet("parkextension/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.parkextension>> Get_parkextension(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// parkextension/21/7 reaches Get_parkextension(21, 7).
			var returned = _apiMethods.Get_parkextension(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/phonebook/1
		[HttpGet("phonebook/"), HttpGet("phonebook/{currentMaxId}"), HttpGet("phonebook/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.phonebook>> Get_phonebook(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// phonebook/600 becomes (600, 500). Here the route value is larger than the default
			// limit, and neither constrains the other.
			var returned = _apiMethods.Get_phonebook(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/phonedevice/1
		[HttpGet("phonedevice/"), HttpGet("phonedevice/{currentMaxId}"), HttpGet("phonedevice/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.phonedevice>> Get_phonedevice(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// phonedevice/0/50 forwards (0, 50).
			var returned = _apiMethods.Get_phonedevice(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/prompt/1
		[HttpGet("prompt/"), HttpGet("prompt/{currentMaxId}"), HttpGet("prompt/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.prompt>> Get_prompt(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// prompt/ uses (0, 500).
			var returned = _apiMethods.Get_prompt(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/promptlang/1
		[HttpGet("promptlang/"), HttpGet("promptlang/{currentMaxId}"), HttpGet("promptlang/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.promptlang>> Get_promptlang(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// promptlang/10/10 reaches (10, 10).
			var returned = _apiMethods.Get_promptlang(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/provider/1
		[HttpGet("provider/"), HttpGet("provider/{currentMaxId}"), HttpGet("provider/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.provider>> Get_provider(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// provider/2 becomes Get_provider(2, 500).
			var returned = _apiMethods.Get_provider(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/prstorage/1
		[HttpGet("prstorage/"), HttpGet("prstorage/{currentMaxId}"), HttpGet("prstorage/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.prstorage>> Get_prstorage(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// prstorage/14/28 forwards (14, 28).
			var returned = _apiMethods.Get_prstorage(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/queue/1
		[HttpGet("queue/"), HttpGet("queue/{currentMaxId}"), HttpGet("queue/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.queue>> Get_queue(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// queue/ uses (0, 500).
			var returned = _apiMethods.Get_queue(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/queue2dn/1
		[HttpGet("queue2dn/"), HttpGet("queue2dn/{currentMaxId}"), HttpGet("queue2dn/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.queue2dn>> Get_queue2dn(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// queue2dn/55/5 reaches (55, 5).
			var returned = _apiMethods.Get_queue2dn(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/queue2managerdn/1
		[HttpGet("queue2managerdn/"), HttpGet("queue2managerdn/{currentMaxId}"), HttpGet("queue2managerdn/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.queue2managerdn>> Get_queue2managerdn(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// queue2managerdn/9 becomes (9, 500).
			var returned = _apiMethods.Get_queue2managerdn(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/recording_participant/1
		[HttpGet("recording_participant/"), HttpGet("recording_participant/{currentMaxId}"), HttpGet("recording_participant/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.recording_participant>> Get_recording_participant(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// recording_participant/0/200 forwards (0, 200).
			var returned = _apiMethods.Get_recording_participant(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/recordings/1
		[HttpGet("recordings/"), HttpGet("recordings/{currentMaxId}"), HttpGet("recordings/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.recordings>> Get_recordings(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// recordings/480/20 reaches Get_recordings(480, 20).
			var returned = _apiMethods.Get_recordings(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/ringgroup/1
		[HttpGet("ringgroup/"), HttpGet("ringgroup/{currentMaxId}"), HttpGet("ringgroup/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.ringgroup>> Get_ringgroup(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// ringgroup/ uses (0, 500).
			var returned = _apiMethods.Get_ringgroup(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/ringgroup2dn/1
		[HttpGet("ringgroup2dn/"), HttpGet("ringgroup2dn/{currentMaxId}"), HttpGet("ringgroup2dn/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.ringgroup2dn>> Get_ringgroup2dn(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// ringgroup2dn/6/60 forwards (6, 60).
			var returned = _apiMethods.Get_ringgroup2dn(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/routepoint/1
		[HttpGet("routepoint/"), HttpGet("routepoint/{currentMaxId}"), HttpGet("routepoint/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.routepoint>> Get_routepoint(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// routepoint/13 becomes (13, 500).
			var returned = _apiMethods.Get_routepoint(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/rule2grp/1
		[HttpGet("rule2grp/"), HttpGet("rule2grp/{currentMaxId}"), HttpGet("rule2grp/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.rule2grp>> Get_rule2grp(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// rule2grp/0/1 forwards (0, 1), so at most the rows Get_rule2grp chooses to return for
			// a limit of one decide the outcome.
			var returned = _apiMethods.Get_rule2grp(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/rule2line/1
		[HttpGet("rule2line/"), HttpGet("rule2line/{currentMaxId}"), HttpGet("rule2line/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.rule2line>> Get_rule2line(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// rule2line/ uses (0, 500).
			var returned = _apiMethods.Get_rule2line(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/rulecalltype/1
		[HttpGet("rulecalltype/"), HttpGet("rulecalltype/{currentMaxId}"), HttpGet("rulecalltype/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.rulecalltype>> Get_rulecalltype(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// rulecalltype/4/8 reaches (4, 8).
			var returned = _apiMethods.Get_rulecalltype(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/rulecondition/1
		[HttpGet("rulecondition/"), HttpGet("rulecondition/{currentMaxId}"), HttpGet("rulecondition/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.rulecondition>> Get_rulecondition(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// rulecondition/17 becomes (17, 500).
			var returned = _apiMethods.Get_rulecondition(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/rulehours/1
		[HttpGet("rulehours/"), HttpGet("rulehours/{currentMaxId}"), HttpGet("rulehours/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.rulehours>> Get_rulehours(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// rulehours/2/24 forwards (2, 24).
			var returned = _apiMethods.Get_rulehours(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/s_push/1
		[HttpGet("s_push/"), HttpGet("s_push/{currentMaxId}"), HttpGet("s_push/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.s_push>> Get_s_push(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// s_push/ uses (0, 500).
			var returned = _apiMethods.Get_s_push(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/s_qcallback/1
		[HttpGet("s_qcallback/"), HttpGet("s_qcallback/{currentMaxId}"), HttpGet("s_qcallback/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.s_qcallback>> Get_s_qcallback(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// s_qcallback/70/35 reaches (70, 35).
			var returned = _apiMethods.Get_s_qcallback(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/s_reporterconfig/1
		[HttpGet("s_reporterconfig/"), HttpGet("s_reporterconfig/{currentMaxId}"), HttpGet("s_reporterconfig/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.s_reporterconfig>> Get_s_reporterconfig(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// s_reporterconfig/1 becomes (1, 500).
			var returned = _apiMethods.Get_s_reporterconfig(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/s_reportrequest/1
		[HttpGet("s_reportrequest/"), HttpGet("s_reportrequest/{currentMaxId}"), HttpGet("s_reportrequest/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.s_reportrequest>> Get_s_reportrequest(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// s_reportrequest/0/20 forwards (0, 20).
			var returned = _apiMethods.Get_s_reportrequest(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/s_sbc/1
		[HttpGet("s_sbc/"), HttpGet("s_sbc/{currentMaxId}"), HttpGet("s_sbc/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.s_sbc>> Get_s_sbc(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// s_sbc/ uses (0, 500).
			var returned = _apiMethods.Get_s_sbc(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/s_scheduledconf/1
		[HttpGet("s_scheduledconf/"), HttpGet("s_scheduledconf/{currentMaxId}"), HttpGet("s_scheduledconf/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.s_scheduledconf>> Get_s_scheduledconf(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// s_scheduledconf/44/11 reaches (44, 11).
			var returned = _apiMethods.Get_s_scheduledconf(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/s_wakeupcalls/1
		[HttpGet("s_wakeupcalls/"), HttpGet("s_wakeupcalls/{currentMaxId}"), HttpGet("s_wakeupcalls/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.s_wakeupcalls>> Get_s_wakeupcalls(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// s_wakeupcalls/8 becomes (8, 500).
			var returned = _apiMethods.Get_s_wakeupcalls(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/s_wmqueue/1
		[HttpGet("s_wmqueue/"), HttpGet("s_wmqueue/{currentMaxId}"), HttpGet("s_wmqueue/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.s_wmqueue>> Get_s_wmqueue(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// s_wmqueue/0/75 forwards (0, 75).
			var returned = _apiMethods.Get_s_wmqueue(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/specialmenu/1
		[HttpGet("specialmenu/"), HttpGet("specialmenu/{currentMaxId}"), HttpGet("specialmenu/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.specialmenu>> Get_specialmenu(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// specialmenu/ uses (0, 500).
			var returned = _apiMethods.Get_specialmenu(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/tenant/1
		[HttpGet("tenant/"), HttpGet("tenant/{currentMaxId}"), HttpGet("tenant/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.tenant>> Get_tenant(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// tenant/1/1 reaches Get_tenant(1, 1).
			var returned = _apiMethods.Get_tenant(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/tenantprop/1
		[HttpGet("tenantprop/"), HttpGet("tenantprop/{currentMaxId}"), HttpGet("tenantprop/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.tenantprop>> Get_tenantprop(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// tenantprop/250 becomes (250, 500).
			var returned = _apiMethods.Get_tenantprop(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/users/1
		[HttpGet("users/"), HttpGet("users/{currentMaxId}"), HttpGet("users/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.users>> Get_users(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// users/0/100 forwards (0, 100) to Get_users.
			var returned = _apiMethods.Get_users(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}

		// GET: Tables from CDR/voicemail/1
		[HttpGet("voicemail/"), HttpGet("voicemail/{currentMaxId}"), HttpGet("voicemail/{currentMaxId}/{limitGet}")]
		public ActionResult<List<RelayServices.Data.Models.voicemail>> Get_voicemail(Int32 currentMaxId = 0, Int32 limitGet = 500)
		{
		// The last action keeps the same order as all the others: the license flag is checked
		// first, so a bad key never reaches Get_voicemail.
		if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);
			// voicemail/ uses (0, 500). As in every paged action above, returned rows give 200 and
			// an empty Result gives 404.
			var returned = _apiMethods.Get_voicemail(currentMaxId, limitGet);
			if (returned.Result.Count() > 0)
				return Ok(returned.Result);
			else
				return NotFound();
		}
		//AUTO-GENERATED: Controller for all tables END here
	}
}
