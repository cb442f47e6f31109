/*
 * Tests types from TWS_Constants and PlugIn. A named pipe server receives a line sent by its
 * client. CDelimiter finds tagged values in message text or bytes and holds the shared message
 * encoding. CsvSchema reads a CSV header and manages a schema.ini beside it, and data contracts
 * round-trip through DataContractSerializer. The CDelimiter encoding is static, so the test that
 * changes it resets it in a finally block, and CsvSchemaTests gets a fresh temporary folder per
 * test that Dispose deletes.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Xml;
using PlugIn;
using TWS_Constants;
using Xunit;

namespace Tests
{
    public class CNamedPipeTests
    {
        [Fact]
        public void TheServerReceivesTheLineSentToItsNameAndIsDisposedBeforeOrAfterAClient()
        {
            // A random pipe name keeps repeated or parallel runs from reaching another server.
            string name = "tws_" + Guid.NewGuid().ToString("N");
            string received = null;
            var done = new ManualResetEvent(false);
            var pipe = new CNamedPipe(name);
            // The event lets the test wait until the handler has stored the message, with a 10
            // second limit instead of a hang.
            pipe.OnMessage += message => { received = message; done.Set(); };

            CNamedPipe.SendMessage(name, "appel 100");

            Assert.True(done.WaitOne(10000));
            Assert.Equal("appel 100", received);
            pipe.Dispose();

            // A server that no client ever reached must also dispose without hanging or throwing.
            new CNamedPipe("tws_" + Guid.NewGuid().ToString("N")).Dispose();
        }
    }

    public class CDelimiterTests
    {
        [Fact]
        public void WaitForGenericEventMustOpenAndCloseTheText()
        {
            // The tag may differ in case, and the input may be text or UTF-8 bytes. It must start
            // and end the input exactly: a leading or trailing space, or an int, gives false.
            Assert.True(CDelimiter.IsStringWaitForGenericEvent("<tws_waitforgenericevent><TOKENGUID>t</TOKENGUID></TWS_WaitForGenericEvent>"));
            Assert.True(CDelimiter.IsStringWaitForGenericEvent(Encoding.UTF8.GetBytes("<TWS_WaitForGenericEvent></TWS_WaitForGenericEvent>")));
            Assert.False(CDelimiter.IsStringWaitForGenericEvent(" <TWS_WaitForGenericEvent></TWS_WaitForGenericEvent>"));
            Assert.False(CDelimiter.IsStringWaitForGenericEvent("<TWS_WaitForGenericEvent></TWS_WaitForGenericEvent> "));
            Assert.False(CDelimiter.IsStringWaitForGenericEvent(42));
        }

        [Fact]
        public void TagsGiveTheTextBetweenThemOrEmpty()
        {
            string text = "<x><tokenguid>T1</tokenguid><MOBILEGUID>M1</MOBILEGUID><OBJECTGUID>O1</OBJECTGUID><EventType>E1</EventType><USERGUID>U1</USERGUID></x>";
            byte[] bytes = Encoding.UTF8.GetBytes(text);

            // Tag names match regardless of case, as "tokenguid" and "EventType" show, and each
            // value is the text between the opening and closing tags.
            Assert.Equal("T1", CDelimiter.GetTokenGuid(bytes));
            Assert.Equal("M1", CDelimiter.GetMobileGuid(text));
            Assert.Equal(new[] { "O1", "O1" }, new[] { CDelimiter.GetObjectGuid(bytes), CDelimiter.GetObjectGuid(text) });
            Assert.Equal(new[] { "E1", "E1" }, new[] { CDelimiter.GetEventType(bytes), CDelimiter.GetEventType(text) });
            Assert.Equal(new[] { "U1", "U1" }, new[] { CDelimiter.GetUserGuid(bytes), CDelimiter.GetUserGuid(text) });

            // With opening tags and no closing tags every getter returns an empty string, as it
            // does for an input that is neither text nor bytes.
            string open = "<TOKENGUID>T1<MOBILEGUID>M1<OBJECTGUID>O1<EVENTTYPE>E1<USERGUID>U1";
            Assert.Equal("", CDelimiter.GetTokenGuid(open) + CDelimiter.GetMobileGuid(open) + CDelimiter.GetObjectGuid(open) + CDelimiter.GetEventType(open) + CDelimiter.GetUserGuid(open));
            Assert.Equal("", CDelimiter.GetTokenGuid(3));
        }

        [Fact]
        public void GetStringGivesEmptyInsteadOfThrowing()
        {
            Assert.Equal("été", CDelimiter.GetString(Encoding.UTF8.GetBytes("été")));
            // A null input gives an empty string rather than an exception.
            Assert.Equal("", CDelimiter.GetString(null));
        }

        [Fact]
        public void BuffersAndEncoding()
        {
            // Constructing with null resets the static encoding to utf-8, the value asserted next.
            new CDelimiter(null);
            try
            {
                Assert.Equal("utf-8", CDelimiter.MsgEncoding);
                // The byte delimiter is the UTF-8 form of the string delimiter, and the audit
                // buffer followed by it equals the combined buffer. ONEZERODELIMITER is one zero
                // byte, and ZERODELIMITER is eight.
                Assert.Equal(CDelimiter.DELIMITER, Encoding.UTF8.GetString(CDelimiter.STATICDELIMITER));
                Assert.Equal(CDelimiter.AUDITBUFFER.Concat(CDelimiter.STATICDELIMITER), CDelimiter.AUDITANDDELIMITERBUFFER);
                Assert.Equal(new byte[1], CDelimiter.ONEZERODELIMITER);
                Assert.Equal(new byte[8], CDelimiter.ZERODELIMITER);

                // After the set to iso-8859-1, the later set to utf-16 is expected to be ignored.
                // GetString then reads the single byte as é.
                CDelimiter.MsgEncoding = "iso-8859-1";
                CDelimiter.MsgEncoding = "utf-16";
                Assert.Equal("iso-8859-1", CDelimiter.MsgEncoding);
                Assert.Equal("é", CDelimiter.GetString(new byte[] { 0xE9 }));

                // The constructor, unlike the setter, does replace an encoding already set.
                new CDelimiter("utf-16");
                Assert.Equal("utf-16", CDelimiter.MsgEncoding);
            }
            finally
            {
                new CDelimiter(null);
            }
        }
    }

    public class CsvSchemaTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "csv_" + Guid.NewGuid().ToString("N"));

        public CsvSchemaTests()
        {
            Directory.CreateDirectory(_dir);
            // The header quotes the first name and separates fields with ";", followed by one data
            // row.
            File.WriteAllText(Path.Combine(_dir, "users.csv"), "\"Name\";Age\nBob;40\n");
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void SchemaIsMadeFromTheHeaderAndReadBack()
        {
            // Field names come from the header with the quotes removed, and getDelimiter gives
            // null before any schema.ini exists.
            Assert.Equal(new[] { "Name", "Age" }, CsvSchema.GetFields(_dir, "users.csv", ";"));
            Assert.Null(CsvSchema.getDelimiter(_dir, "users.csv"));

            string[] schema = CsvSchema.GetSchema(_dir, "users.csv", ";");
            // Each column is named in quotes and declared as text of width 255. The columns follow
            // the section name, the header flag, the delimiter and the scan settings.
            Assert.Equal(new[] { "[users.csv]", "ColNameHeader=True", "Format=Delimited(;)", "MaxScanRows=70", "CharacterSet=OEM",
                "Col1=\"Name\" Char Width 255", "Col2=\"Age\" Char Width 255" }, schema);

            // Once written, the delimiter is found for the file name in any case, and a file
            // without a section gives null.
            CsvSchema.CreateSchema(_dir, "users.csv", schema);
            Assert.Equal(";", CsvSchema.getDelimiter(_dir, "USERS.CSV"));
            Assert.Null(CsvSchema.getDelimiter(_dir, "other.csv"));
        }

        [Fact]
        public void CreateSchemaReplacesTheSectionOfTheFile()
        {
            string ini = Path.Combine(_dir, "schema.ini");
            File.WriteAllLines(ini, new[] { "[users.csv]", "Format=Delimited(,)", "[fixed.csv]", "Format=FixedLength" });

            // The old users.csv section is removed and the new one appended, leaving fixed.csv
            // first. A section whose Format is not Delimited gives no delimiter.
            CsvSchema.CreateSchema(_dir, "users.csv", new[] { "[users.csv]", "Format=Delimited(|)" });

            Assert.Equal(new[] { "[fixed.csv]", "Format=FixedLength", "[users.csv]", "Format=Delimited(|)" }, File.ReadAllLines(ini));
            Assert.Equal("|", CsvSchema.getDelimiter(_dir, "users.csv"));
            Assert.Null(CsvSchema.getDelimiter(_dir, "fixed.csv"));
        }
    }

    public class DataContractTests
    {
        /// <summary>
        /// The serializer is built for the runtime type of the value, so that type's own contract
        /// and members are written.
        /// </summary>
        private static string write(object value)
        {
            var output = new StringWriter();
            using (var xml = XmlWriter.Create(output))
                new DataContractSerializer(value.GetType()).WriteObject(xml, value);
            return output.ToString();
        }

        private static T read<T>(string xml)
        {
            using (var reader = XmlReader.Create(new StringReader(xml)))
                return (T)new DataContractSerializer(typeof(T)).ReadObject(reader);
        }

        [Fact]
        public void FacilityMakeCallIsWrittenAsAModuleCommand()
        {
            string xml = write(new FacilityMakeCall { Facility = "100" });

            // The object is written under the root name ModuleCommand. On reading back, Module is
            // "SIP" and Command is "FacilityMakeCall", although the test never set either.
            Assert.Contains("<ModuleCommand ", xml);
            var call = read<FacilityMakeCall>(xml);
            Assert.Equal(new[] { "SIP", "FacilityMakeCall", "100" }, new[] { call.Module, call.Command, call.Facility });
        }

        [Fact]
        public void ResponsesReadBackWithTheirOwnMembers()
        {
            // Each response reads back with Module "SIP", which the test never set, and with its
            // own members intact.
            var resp = read<ModuleCommandResp>(write(new ModuleCommandResp { Command = "Dial", Message = "m", Result = "OK", cid = "7" }));
            Assert.Equal(new[] { "SIP", "Dial", "m", "OK", "7" }, new[] { resp.Module, resp.Command, resp.Message, resp.Result, resp.cid });

            var vol = read<GetAudioVolResp>(write(new GetAudioVolResp { Vol = 80, cid = "8" }));
            Assert.Equal(new object[] { "SIP", 80, "8" }, new object[] { vol.Module, vol.Vol, vol.cid });

            var mute = read<GetAudioMuteResp>(write(new GetAudioMuteResp { Mute = true }));
            Assert.True(mute.Mute);
            Assert.Equal("SIP", mute.Module);
        }

        [Fact]
        public void ServiceControllerStatusReadsTheServiceContract()
        {
            // The XML uses the data contract namespace of System.ServiceProcess, so the enum must
            // be bound to that namespace and name for StopPending to be read.
            string xml = "<ServiceControllerStatus xmlns=\"http://schemas.datacontract.org/2004/07/System.ServiceProcess\">StopPending</ServiceControllerStatus>";

            Assert.Equal(FenroNix.SELDAREX_AdminWebSvc.ServiceControllerStatus.StopPending, read<FenroNix.SELDAREX_AdminWebSvc.ServiceControllerStatus>(xml));
        }
    }
}
