/*
 * Serves HTTP GET endpoints for office holidays, the office-state override and adding a group
 * member. Each action first checks the shared licensing state and returns 401 with BADKEYERROR if
 * the key is bad, before it reads or changes any data. Holiday queries read the current tenant
 * through _tcxUtilities.ps, while office state and group changes go through _apiMethods. Any
 * exception is logged by its message only and becomes a bare 500.
 */
using System;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using LanvoLix.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TCX.Configuration;

namespace RelayServicesHost.Controllers
{
	public partial class V1Controller : ControllerBase
	{
		[ApiExplorerSettings(GroupName = "Holidays / Office Hours")]
		[HttpGet("OverrideOfficeState", Name = "GetOverrideOfficeState")]
		public ActionResult<string> OverrideOfficeState()
		{
			string qState = string.Empty;

			try
			{
				if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);

				// An empty argument is passed, so this endpoint takes no caller input, and the
				// returned string is sent back unchanged as the body.
				qState = _apiMethods.OverrideOfficeState("");
			}
			catch (Exception ex)
			{
				_log.LogError(ex.Message);
				return StatusCode(500);
			}

			return Ok(qState);
		}

		[ApiExplorerSettings(GroupName = "Holidays / Office Hours")]
		[HttpGet("GetOfficeHolidays/", Name = "GetOfficeHolidays")]
		public ActionResult<OfficeHoliday[]> GetOfficeHolidays()
		{
			OfficeHoliday[] holidays = null;

			try
			{
				if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);

				holidays = _tcxUtilities.ps.GetTenant().GetOfficeHolidays();
			}
			catch (Exception ex)
			{
				_log.LogError(ex.Message);
				return StatusCode(500);
			}

			return Ok(holidays);
		}

		[ApiExplorerSettings(GroupName = "Holidays / Office Hours")]
		[Obsolete("GetHolidayOfToday is obsolete in the 3CX API.  Use methods IsHoliday() or GetOfficeHolidays() instead.")]
		[HttpGet("GetHolidayOfToday/", Name = "GetHolidayOfToday")]
		public ActionResult<OfficeHoliday> GetHolidayOfToday()
		{
			OfficeHoliday holidayToday = null;

			try
			{
				if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);

				holidayToday = _tcxUtilities.ps.GetTenant().GetHolidayOfToday();
			}
			catch (Exception ex)
			{
				_log.LogError(ex.Message);
				return StatusCode(500);
			}

			return Ok(holidayToday);
		}

		[HttpGet("IsHoliday/{encodedDateString?}", Name = "IsHoliday")]
		public ActionResult<bool> IsHoliday(string encodedDateString = "")
		{
			bool isHoliday = false;

			try
			{
				if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);

				// decode base64 date 
				string qDateJsonString = _apiMethods.DecodeBase64UTF8(encodedDateString);
				// MinValue stays if parsing fails, because the parse error is only logged; the
				// holiday check below still runs for that minimum date and the reply is still a
				// 200.
				DateTimeOffset requestedDate = DateTimeOffset.MinValue;

				// if date is empty use today
				if (String.IsNullOrWhiteSpace(qDateJsonString))
					requestedDate = DateTimeOffset.Now;
				else
				{
					try
					{ requestedDate = DateTimeOffset.Parse(qDateJsonString); }
					catch (Exception ex)
					{
						_log.LogError(ex.Message);
					}
				}

				// check whether the date is a holiday
				isHoliday = _tcxUtilities.ps.GetTenant().IsHoliday(requestedDate);

			}
			catch (Exception ex)
			{
				_log.LogError(ex.Message);
				return StatusCode(500);
			}

			return Ok(isHoliday);
		}


		#region Fancy Queues
		[ApiExplorerSettings(GroupName = "Groups")]
		[HttpGet("AddMemberToGroup/{json}", Name = "AddMemberToGroup")]
		public ActionResult<bool> AddMemberToGroup(string json)
		{
			bool memberAdded = false;

			try
			{
				if (_licensing.BadLicenseKey) return Unauthorized(BADKEYERROR);

				// The JSON comes in as a URL path segment, so the caller must URL-encode it;
				// JObject.Parse throws on malformed text, which ends in the 500 below.
				dynamic obj = JObject.Parse(json);

				// A missing property reads as null through dynamic access; Content then replies
				// with a 200 and help text rather than an error status, and echoes the raw input.
				if (obj.groupName == null || obj.extension == null)
					return Content($"Please check the parameters you passed.{json} actual paramters are  {{ 'groupName': 'sales', 'extension': '100' }}  ");

				string groupName = obj.groupName;
				_log.LogDebug("groupName={groupName}", groupName);

				string extension = obj.extension;
				_log.LogDebug("extension={extension}", extension);

				// The returned flag from _apiMethods becomes the response body as it is.
				memberAdded = _apiMethods.AddMemberToGroup(groupName, extension);
			}
			catch (Exception ex)
			{
				_log.LogError(ex.Message);
				return StatusCode(500);
			}

			return Ok(memberAdded);
		}
        #endregion
    }
}
