using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using NAudio.Wave;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RelayServices.Data.TcxClones;
using VoIPToys.Common.Net;

namespace RelayServicesHost {
    public partial class ApiMethods : IApiMethods {

	    /// <summary>
		/// move the phone(s) associated with a particular extension number to a new extension number
		/// note that the existing extension will no longer have phone(s) associated with it
		/// </summary>
		/// <param name="fromExtension">From extension.</param>
		/// <param name="toExtension">To extension.</param>
		/// <param name="autoProv">send a SIP Notify for each of the phones to indicate auto-provisioning.</param>
		/// <param name="reboot">reboot the phone(s)</param>
		/// <param name="firstName">update the first name on the Extension.  if not specified, it will use the existing first name</param>
		/// <param name="lastName">update the last name on the Extension</param>
		public bool MoveAllPhoneDevices(string fromExtension, string toExtension, bool autoProv, bool reboot, 
			string firstName, string lastName) {

			// Any exception is logged and the method returns false. Steps already done, such as
			// the name update or the phone removal, are not undone.
			var ret = false;

			try {

				_log.LogInformation($"From extension={fromExtension}, To extension={toExtension}");

				//validate the fromExtension
				var fromExtensionObj = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(extension => extension.Number == fromExtension)
					.FirstOrDefault();

				if (fromExtensionObj == null) {
					throw new System.ArgumentException($"The 'From' extension {fromExtension} does not exist in the phone system");
				}

				//validate the toExtension
				var toExtensionObj = TCX.Configuration.PhoneSystem.Root.GetExtensions().Where(extension => extension.Number == toExtension)
					.FirstOrDefault();

				if (toExtensionObj == null) {
					throw new System.ArgumentException($"The 'To' extension {toExtension} does not exist in the phone system");
				}

				var phoneDevices = new List<PhoneDevice>();

				//copy each of the phones from the from extension into phone devices list
				foreach (var phoneDevice in fromExtensionObj.PhoneDevices) {

					// Each phone is cloned before RemoveAllPhoneDevices runs, so the list still
					// holds the phone settings after the source extension is emptied.
					phoneDevices.Add(_tcxObjectCloner.ClonePhoneDevice(phoneDevice, 2));
				}

				// An empty source extension throws here, before anything on either extension has
				// been changed.
				if (phoneDevices.Count < 1) {
					throw new System.Exception("no phones associated with owner's extension");
				}

				//update the first and last name on the Extension
				var firstNameToUse = string.IsNullOrEmpty(firstName) ? toExtensionObj.FirstName : firstName;
				var lastNameToUse = string.IsNullOrEmpty(lastName) ? toExtensionObj.LastName : lastName;

				var stringProperties = new Dictionary<string, string>();

				stringProperties.Add("FirstName", firstNameToUse);
				stringProperties.Add("LastName", lastNameToUse);

				// The names are written before the phones move. If a later step throws, the "To"
				// extension keeps the new names.
				UpdateExtStringProperties(toExtension, stringProperties);

				// The phones are removed from the source before they are attached to the target,
				// so the same phone is never on both extensions.
				RemoveAllPhoneDevices(fromExtension);
				ReplaceAllPhoneDevices(toExtension, phoneDevices);

				//if auto-provision option is indicated
				if (autoProv) {
					// When both flags are set, each phone gets a provisioning notify and then a
					// reboot notify.
					SendSipNotifyForExtensionAllPhones(toExtension, false);
				}

				//if reboot
				if (reboot) {
					SendSipNotifyForExtensionAllPhones(toExtension, true);
				}

				ret = true;

			} catch (Exception e) {
				_log.LogError(e, $"From extension={fromExtension}, To extension={toExtension}");
			}

			return ret;
		}

		/// <summary>
		/// send a reboot phone notification (or a simple provisioning notification) 
		/// via the phone PBX system to all phones for a particular extension
		/// </summary>
		/// <param name="extension"><see cref="string"/>the extension to send a SIP Notify for</param>
		/// <param name="reboot"><see cref="bool"/>true will reboot the phone; false will just provision the phone</param>
		/// <returns></returns>
		public bool SendSipNotifyForExtensionAllPhones(string extension, bool reboot) {

			var ret = false;

			try {

				_log.LogInformation($"extension={extension}, reboot={reboot}");

				var ext = GetExtensionByNumber(extension, 2);

					foreach (var phone in ext.PhoneDevices) {

						// The address comes from the detected-devices list first. ARP is used only
						// when that gives nothing or only whitespace.
						var ipAddress = string.Empty;

							var devInfo = GetDeviceInfo(phone.MAC);
							if (devInfo != null) ipAddress = devInfo.NetworkAddress;

						if (string.IsNullOrWhiteSpace(ipAddress)) {
							ipAddress = GetIpFromArp(phone.MAC);
						}

						//send a check-sync notification to the designated phone
						var body = new Dictionary<string, string>();
						// The bool is formatted with its default casing, so reboot=true gives
						// "check-sync;reboot=True".
						body["event-name"] = $"check-sync;reboot={reboot}";
						body["event-content-subtype"] = "url";
						body["contact"] = $"{ext.Number.ToString()}@{ipAddress}";

						_tcxUtilities.ps.InvokeCommand("reboot-phone", body);
					}

				
				// This is also true when the extension has no phones, since the loop then sends
				// nothing.
				ret = true;

			} catch (Exception e) {
				_log.LogError(e, $"extension={extension}, reboot={reboot}");
			}

			return ret;
		}

		public string GetIpFromArp(string mac) {

			var ipAddress = String.Empty;
			// Any failure is logged and an empty string is returned.
			try {
				_log.LogInformation($"");
				var arpUtils = new ARPUtils();
				ipAddress = arpUtils.GetIP(mac);
			}
			catch (System.Exception e) {
				_log.LogError(e, $"");
			}

			return ipAddress;
		}

		/// <summary>
		/// get the device info for a provided phone MAC address
		/// </summary>
		/// <param name="macAddress"></param>
		/// <returns><see cref="DeviceInfo"/></returns>
		public DeviceInfo GetDeviceInfo(string macAddress) {

			DeviceInfo? devInfo = null;

			try {

				_log.LogInformation($"macAddress={macAddress}");

				//get the dectected devices from the database
				var deviceInfos = _tcxUtilities.ps.GetDetectedDevices();

				//find the device info based on the macAddress
				var tcxDeviceInfo = deviceInfos.Where(device => device.MAC.EndsWith(macAddress.ToLower()) ||
					device.MAC.EndsWith(macAddress.ToUpper()))
					.FirstOrDefault();

				if (deviceInfos != null) {
					devInfo = _tcxObjectCloner.CloneDeviceInfo(tcxDeviceInfo);
				}

				// The exception is caught below, so callers get null rather than an exception when
				// no device matches.
				if (devInfo == null) throw new Exception($"Unable to find device with mac address: {macAddress}");
				
			}
			catch (Exception e) {
				_log.LogError(e, $"macAddress={macAddress}");
			}

			return devInfo;
		}

		/// <summary>
			/// used to update an extension's forward rule for an external line did
			/// </summary>
			/// <param name="extNumber"><see cref="string"/>the external line number to lookup</param>
			/// <param name="did"><see cref="string"/>did incoming number</param>
			/// <param name="forwardToNumber"><see cref="string"/>forward to number - i.e. 100</param>
			/// <param name="forwardType"><see cref="DestinationType"/>the type of destination to forward</param>
			/// <returns><see cref="bool"/>true for success; false for failure</returns>
			public bool UpdateExternalLineForwardRule(string extNumber, string did, string forwardToNumber, DestinationType forwardType) {

			var ret = false;

			try {

				_log.LogInformation($"externalLineNumber={extNumber},did={did},forwardTo={forwardToNumber},forwardType={forwardType}");

				using (var ext = _tcxUtilities.ps.GetDNByNumber(extNumber) as TCX.Configuration.Extension) {

					if (ext == null) {
						throw new ArgumentException($"Not a valid external line:{ext} externalLineNumber");
					}

					//find the existing forward rule for the DID
					var forwardingRule = ext.ForwardingRules.Where(rr => rr.Data == did).FirstOrDefault();

					//find the wildcard if no exact match
					if (forwardingRule == null) {

						var wildCardRules = ext.ForwardingRules.Where(rr => rr.Data.StartsWith("*"));

						if (wildCardRules?.Any() == true) {
							// The leading stars are trimmed and the DID is matched by suffix. A
							// rule "*1234" matches DID "5551234". When several wildcards match,
							// the first in rule order wins.
							forwardingRule = wildCardRules.Where(rr => did.EndsWith(rr.Data.TrimStart("*".ToCharArray()))).FirstOrDefault();
						}
					}

					if (forwardingRule == null) {
						throw new ArgumentException($"{did} is not a valid did on the given external line of {ext}", nameof(did));
					}

					//validate the forward type and the forwardToNumber
					//need to allow for just changing the "To" type - so validate existing numbers
					switch (forwardType) {

						case DestinationType.Extension:
							if (GetExtensionByNumber(forwardToNumber) == null) {
								throw new ArgumentException($"{forwardToNumber} is not a valid Extension.  Change the specified forward type or the dn number.", nameof(forwardToNumber));
							}
							break;
						case DestinationType.Queue:
							if (GetQueueExtension(forwardToNumber, 1) == null) {
								throw new ArgumentException($"{forwardToNumber} is not a valid Queue.  Change the specified forward type or the dn number.", nameof(forwardToNumber));
							}
							break;
						case DestinationType.RingGroup:
							var rg = _tcxUtilities.ps.GetRingGroups().Where(n => n.Number == forwardToNumber).FirstOrDefault();
							if (rg == null) {
								throw new ArgumentException($"{forwardToNumber} is not a valid Ring Group.  Change the specified forward type or the dn number.", nameof(forwardToNumber));
							}
							break;
						case DestinationType.IVR:
							var ivr = _tcxUtilities.ps.GetIVRs().Where(n => n.Number == forwardToNumber).FirstOrDefault();
							if (ivr == null) {
								throw new ArgumentException($"{forwardToNumber} is not a valid Digital Receptionist.  Change the specified forward type or the dn number.", nameof(forwardToNumber));
							}
							break;
					}

					// The destination type is set on every call, so an existing number can be kept
					// while only its type changes.
					forwardingRule.Forward.To = (TCX.Configuration.DestinationType)forwardType;

					if (forwardType == DestinationType.External) {
						forwardingRule.Forward.External = forwardToNumber;

					}
					else {
						// The DN is looked up again by number, so the destination must already
						// exist in the phone system.
						forwardingRule.Forward.Internal = _tcxUtilities.ps.GetDNByNumber(forwardToNumber);
					}

					// The rule is saved while the extension is still inside the using block.
					ext.Save();
				}

				ret = true;
			}
			catch (Exception e) {
				_log.LogError(e, $"externalLineNumber={extNumber},did={did},forwardTo={forwardToNumber},forwardType={forwardType}");
				ret = false;
			}

			return ret;
		}


		/// <summary>
		/// Decode a Base64 UTF-8 encoded string
		/// </summary>
		/// <param name="encodedString"></param>
		/// <returns></returns>
		public string DecodeBase64UTF8(string encodedString) {

			var decodedString = string.Empty;

			try {
				// This uses the URL-safe alphabet, and padding is optional. Invalid input is
				// logged and an empty string is returned.
				var encodedbytes = Microsoft.AspNetCore.WebUtilities.WebEncoders.Base64UrlDecode(encodedString);
				decodedString = Encoding.UTF8.GetString(encodedbytes);

			}
			catch (Exception e) {
				_log.LogError(e.Message);
			}

			return decodedString;
		}

		/// <summary>
		/// Build a JSON string from a List of string parameters - standard KVP format.
		/// so this list would build a string formatted as: { "key": "value", "key2": "value2" }
		/// applies escaped single quotes to indicate regular single quotes in the string - so escape those as well
		/// otherwise, this will fail subsequent json deserialization
		/// </summary>
		/// <param name="parameters"><see cref="List{string}"/>list of parameters to be used for the method call</param>
		/// <returns></returns>
		public string BuildJsonParameterList(List<string> parameters) {

			var ret = string.Empty;

			try {

				var json = new StringBuilder();
				json.Append("{ ");

				// Counting starts at 1, so odd positions are keys and even positions are values.
				// ["a","1","b","2"] gives "{ 'a': '1', 'b': '2' }".
				var i = 1;
				foreach (var parameter in parameters) {

					//append a key
					if ((i % 2) != 0) 
						json.Append($"'{parameter}': ");

					//append a value - always follows a key
					//but add a comma after it, because another key-value pair will follow
					else
						json.Append($"'{parameter}', ");

					i++;
				}

				json.Append($"}}");

				ret = json.ToString();

				//find the last occurence of a comma in the whole thing, 
				//and then just replace that one
				//with an empty string
				var lastComma = ret.LastIndexOf(",");

				// This removes only the comma left after the last value, just before the closing
				// brace.
				ret = ret.Remove(lastComma, 1).Insert(lastComma, string.Empty);
			}
			catch (Exception e) {
				_log.LogError(e.Message);
			}

			return ret;
		}

		/// <summary>
		/// given a .wav file - return the duration (in seconds) of the file
		/// method will always be successful even if there is an exception
		/// </summary>
		/// <param name="filePath"><see cref="string"/>path to .wav file</param>
		/// <returns><see cref="string"/>string representation of the duration of the .wav file or "0"</returns>
		public string CalcDuration(string filePath) {

			var ret = string.Empty;

			try {
				using var reader = new WaveFileReader(filePath);
				// TimeSpan formats as "hh:mm:ss.fffffff", so 65.5 seconds becomes "00:01:05" once
				// the fraction is split off.
				var duration = reader.TotalTime.ToString().Trim().Split('.');

				ret = duration.FirstOrDefault();

				if (string.IsNullOrEmpty(ret.Trim())) ret = "0";
			}
			catch (Exception) {
				// Any read failure, such as a missing file or a non-wave file, yields "0".
				ret = "0";
			}

			return ret;
		}

		/// <summary>
		/// validate that a given sql connection string will provide a valid connection
		/// method will inidcate whether it WAS or WAS NOT successful along with the exception message
		/// in string format
		/// </summary>
		/// <param name="connstring"></param>
		/// <returns></returns>
		public string TestSqlConnection(string connstring) {

			string? ret;

			try {
				using (var conn = new SqlConnection(connstring)) {
					conn.Open();
					ret = "success";
				}
			}
			catch (Exception e) {
				// On failure, a malformed connection string included, the caller receives the
				// exception message in place of "success".
				ret = e.Message;
			}

			return ret;
		}

		/// <summary>
		/// Encode a string using UrlEncode base 64 and UTF-8 encoding
		/// </summary>
		/// <param name="originalString"></param>
		/// <returns></returns>
		public string Base64UrlEncode(string originalString) {

			var encodedString = string.Empty;

			try {
				var bytes = Encoding.UTF8.GetBytes(originalString);
				encodedString = Microsoft.AspNetCore.WebUtilities.WebEncoders.Base64UrlEncode(bytes);
				
			}
			catch (Exception e) {
				_log.LogError(e.Message);
			}

			return encodedString;
		}

		/// <summary>
		/// Encode a string using Base64 and UTF-8 encoding
		/// </summary>
		/// <param name="unencodedString"></param>
		/// <returns></returns>
		public string EncodeBase64UTF8(string unencodedString) {

			var encodedString = string.Empty;

			try {
				var bytes = Encoding.UTF8.GetBytes(unencodedString);
				encodedString = Convert.ToBase64String(bytes);

			}
			catch (Exception e) {
				_log.LogError(e.Message);
			}

			return encodedString;
		}

		/// <summary>
		/// Decode a Base64 ASCII encoded string
		/// </summary>
		/// <param name="originalString"></param>
		/// <returns></returns>
		public string Base64UrlDecode(string originalString) {

			var decodedString = string.Empty;

			try {
				var encodedbytes = Microsoft.AspNetCore.WebUtilities.WebEncoders.Base64UrlDecode(originalString);
				// ASCII decoding turns every byte above 127 into '?', so UTF-8 text with non-ASCII
				// characters does not round-trip.
				decodedString = Encoding.ASCII.GetString(encodedbytes);

			}
			catch (Exception e) {
				_log.LogError(e.Message);
			}

			return decodedString;
		}

		/// <summary>
		/// given the name of a Class, build an html table dislaying property
		/// names for the class
		/// </summary>
		/// <param name="fullyQualifiedClassName"></param>
		/// <returns></returns>
		public string BuildClassHtmlTable(string fullyQualifiedClassName) {

			var ret = string.Empty;
			try {
				var htmlTable = new StringBuilder();
				htmlTable.Append($"<table style='border: 1px solid gray'>{Environment.NewLine}");
				htmlTable.Append($"  <tr class='dochead'>{Environment.NewLine}");
				htmlTable.Append($"    <td>Property</td>{Environment.NewLine}");
				htmlTable.Append($"    <td>Data Type</td>{Environment.NewLine}");
				htmlTable.Append($"    <td>Nullable</td>{Environment.NewLine}");
				htmlTable.Append($"  </tr>{Environment.NewLine}");

				// An unknown name makes FindType return null. The exception that follows is
				// caught, and its message is returned in place of the table.
				var classType = FindType(fullyQualifiedClassName);

				var pinfo = classType.GetProperties();

				foreach (var t in pinfo) {

					var propName = t.Name;
					var propTypeName = t.PropertyType.Name;
					var isNullableStr = string.Empty;

					var uType = Nullable.GetUnderlyingType(t.PropertyType) ?? t.PropertyType;
					// A nullable value property reports its type name as "Nullable`1", so the
					// underlying type name is shown instead and the row is marked.
					if (propTypeName.StartsWith("Nullable")) {
						propTypeName = uType.Name;
						isNullableStr = "X";
					}


					htmlTable.Append($"<tr class='doc'>{Environment.NewLine}");
					htmlTable.Append($"  <td>{propName}</td>{Environment.NewLine}");
					htmlTable.Append($"  <td>{propTypeName}</td>{Environment.NewLine}");
					htmlTable.Append($"  <td align=center>{isNullableStr}</td>{Environment.NewLine}");
					htmlTable.Append($"</tr>{Environment.NewLine}");

				}

				htmlTable.Append($"</table>{Environment.NewLine}");

				ret = htmlTable.ToString();

			}
			catch (Exception e) {

				ret = e.Message;

			}

			return ret;
		}

		private object GetInstance(string fullyQualifiedClassName) {

			var type = FindType(fullyQualifiedClassName);
			if (type != null)
				return Activator.CreateInstance(type);

			return null;
		}

		private Type FindType(string fullyQualifiedClassName) {

			//the type could be within the same class - like an inner class
			Type type = Type.GetType(fullyQualifiedClassName);
			if (type != null)
				return type;

			//shouldn't be too many assemblies here...
			foreach (var a in AppDomain.CurrentDomain.GetAssemblies()) {
				// The first loaded assembly that defines the name wins.
				type = a.GetType(fullyQualifiedClassName);
				if (type != null)
					return type;
			}

			return null;
		}

		/// <summary>
		/// foramt the provided json for html display
		/// so all spaces will be converted to "&nbsp;"
		/// and all carriage return, line feeds will be converted to "<br />"
		/// </summary>
		/// <param name="json"><see cref="string"/>the full json string to format</param>
		/// <returns></returns>
		public string FormatJsonForHtmlDisplay(string json) {

			var jsonString = string.Empty;

			try {
				
				// Parsing rejects invalid JSON, and the parser's message is then returned as the
				// result.
				jsonString = JToken.Parse(json).ToString(Formatting.Indented)
					.Replace(" ", "&nbsp;").Replace("\r\n", "<br />");

			}
			catch (Exception e) {
				jsonString = e.Message;
			}

			return jsonString;
		}

		public string GenerateToken(int length) {

			string strToken = null;

			using (var rng = new System.Security.Cryptography.RNGCryptoServiceProvider()) {

				// The length is a byte count, not a character count. 16 bytes give 24 Base64
				// characters, which may include '+', '/' and '=' padding.
				var randomNumber = new byte[length];
				rng.GetBytes(randomNumber);

				strToken = Convert.ToBase64String(randomNumber);
			}

			return strToken;
		}
	}
}
