/*
 * Checks the cloner against a phone-system fixture and against files written into fresh temporary
 * directories. Each test clones one object, checks the fields that come through, and then checks
 * that absent or null input gives null instead of an exception.
 */
using System.IO;
using System.Linq;
using Microsoft.Extensions.Logging.Abstractions;
using RelayServices.Clone;
using TCX.Configuration;
using Xunit;

namespace RelayServices.Tests
{
    public class ClonerTests
    {
        /// <summary>
        /// The logger discards all output. xUnit builds a new class instance for each test, so no
        /// test sees cloner state left by another.
        /// </summary>
        readonly ITcxObjectCloner cloner = new TcxObjectCloner(NullLogger<TcxObjectCloner>.Instance);

        [Fact]
        public void ExtensionPhoneDevicesAreClonedFromDepthTwo()
        {
            var ps = PhoneSystem.Reset("tests", null, 0, null, null, null, null, null);
            var extension = (Extension)ps.GetDNByNumber("100");

            // Depth 2 is what brings nested phone devices into the clone. The default depth used
            // below leaves PhoneDevices null but still copies scalar fields such as Number.
            var deep = cloner.CloneExtension(extension, 2);
            Assert.Equal("000b82aabb01", Assert.Single(deep.PhoneDevices).MAC);
            Assert.Equal("Ada", deep.FirstName);

            var shallow = cloner.CloneExtension(extension);
            Assert.Null(shallow.PhoneDevices);
            Assert.Equal("100", shallow.Number);
            // A null extension gives a null clone rather than an exception.
            Assert.Null(cloner.CloneExtension(null));
        }

        [Fact]
        public void CdrIsReadFromTheCallRecordLine()
        {
            var dir = Repo.NewTempDir();
            // There are 27 comma-separated fields, f1 to f27. Index 7 is the eighth field, and the
            // assertions show it maps to FromNo, the first to HistoryId and the last to
            // MissedQueueCalls.
            var fields = Enumerable.Range(1, 27).Select(i => "f" + i).ToArray();
            fields[7] = "100";
            File.WriteAllText(Path.Combine(dir, "cdr.log"), "Call " + string.Join(",", fields) + "\n");

            var cdr = cloner.CloneCdr(dir, "cdr.log");
            Assert.Equal("f1", cdr.HistoryId);
            Assert.Equal("100", cdr.FromNo);
            Assert.Equal("f27", cdr.MissedQueueCalls);
            Assert.Null(cloner.CloneCdr(dir, "missing.log"));
            Assert.Null(cloner.CloneCdr(null, "cdr.log"));
        }

        [Fact]
        public void VoicemailXmlIsReadWithOrWithoutItsSuffix()
        {
            var dir = Repo.NewTempDir();
            File.WriteAllText(Path.Combine(dir, "vm1.xml"),
                "<VOICEMSG><FILE CALLER_NAME=\"Ben\" CALLER=\"101\" DURATION=\"7\">vm1.wav</FILE><FLAGS>0</FLAGS><CREATED>2026-12-13</CREATED><NOTIFIED>1</NOTIFIED></VOICEMSG>");

            // The path has no .xml suffix, yet the file vm1.xml is still found.
            var voicemail = cloner.CloneVoicemailXml(Path.Combine(dir, "vm1"));
            Assert.Equal("Ben", voicemail.Caller_Name);
            Assert.Equal("vm1.wav", voicemail.FileName);
            // The XML has no element for Heard, and the clone reports an empty string for it, not
            // null.
            Assert.Equal("", voicemail.Heard);
            Assert.Null(cloner.CloneVoicemailXml(Path.Combine(dir, "vm2")));
        }
    }
}
