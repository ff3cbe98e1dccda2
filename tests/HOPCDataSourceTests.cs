/*
 * xUnit tests of the HOPC data source against a historian server read from a .csv file. Each test
 * gets a new temporary folder named in OPCHDA_SERVER_DIR holding the server Test.Historian.1, TZ
 * set to a zone five hours ahead of UTC, and a trace listener that gathers the log. The asserts
 * check what the user is shown, through RecordingMessageHandler, and what is logged, through
 * RecordingTraceListener.Text; Dispose removes the listener and the folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

using Syrofen.Support;
using Syrofen.Support.User;
using Xunit;

// The tests point OPCHDA_SERVER_DIR at folders of their own, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Syrofen.SCADA.Domain.HOPC.Tests
{
    public class HOPCDataSourceTests : IDisposable
    {
        private const string ServerName = "Test.Historian.1";
        private static readonly DateTime Start = new DateTime(2026, 3, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets a folder of its own.
        /// </summary>
        private string m_folder = Directory.CreateTempSubdirectory().FullName;
        private RecordingMessageHandler m_messageHandler = new RecordingMessageHandler();
        private RecordingTraceListener m_log = new RecordingTraceListener();

        #region constructor
        public HOPCDataSourceTests()
        {
            // A zone other than UTC, so that the conversions between local time and UTC show.
            Environment.SetEnvironmentVariable("TZ", "Etc/GMT-5");
            // Drops the cached local zone, so TimeZoneInfo.Local is read again after TZ changes.
            TimeZoneInfo.ClearCachedData();
            Environment.SetEnvironmentVariable("OPCHDA_SERVER_DIR", m_folder);
            // Fast.Signal: 500 values ten seconds apart.
            File.WriteAllLines(Path.Combine(m_folder, ServerName + ".csv"), new[]
            {
                "Tank.Level,R8,2026-03-01T00:00:00Z,192,12.5",
                "Tank.Mode,BSTR,2026-03-01T00:00:00Z,64,42.5",
                "Tank.Mode,BSTR,2026-03-01T00:10:00Z,262336,Auto, local",
                "Tank.Level,R8,2026-03-01T00:10:00Z,0,13",
                "Pump.Running,BOOL,2026-03-01T00:00:00Z,192,true",
                "Pump.Count,I4,2026-03-01T00:00:00Z,192,7",
                "Pump.Gap,EMPTY,2026-03-01T00:00:00Z,192,"
            }.Concat(Enumerable.Range(0, 500).Select(i => "Fast.Signal,R8," + Start.AddSeconds(10 * i).ToString("o") + ",192," + i)));
            // Trace.Listeners is shared by the whole process, so Dispose takes this listener out
            // again.
            Trace.Listeners.Add(m_log);
        }
        #endregion constructor

        #region methods
        public void Dispose()
        {
            Trace.Listeners.Remove(m_log);
            Directory.Delete(m_folder, true);
        }

        [Fact]
        public void GetOPCServerList_ListsTheServersOfTheHost()
        {
            File.WriteAllText(Path.Combine(m_folder, "Other.Historian.csv"), "");

            // Names sort ordinally, O before T; the empty file counts as a server because only the
            // file names are listed.
            Assert.Equal(new[] { "Other.Historian", ServerName }, HOPCDataSourceConnection.GetOPCServerList("localhost", m_messageHandler));
            Assert.Empty(m_messageHandler.Messages);
        }

        [Fact]
        public void Failures_WithoutOPCOrWithAnUnreachableHost_AreShownAndAnswerEmpty()
        {
            // A host other than this machine makes GetServerList throw the RPC-unavailable
            // COMException, shown as a warning with its description.
            Assert.Empty(HOPCDataSourceConnection.GetOPCServerList("unreachable-host", m_messageHandler));

            // Without the variable, HistorianFolder.FolderPath throws InvalidCastException. The
            // user sees the text OPCFoundationCoreComponentsNotFound, as a warning from the server
            // list and as an error from Open, and the text is also logged.
            Environment.SetEnvironmentVariable("OPCHDA_SERVER_DIR", null);
            string notFound = TextManager.Current["OPCFoundationCoreComponentsNotFound"];
            Assert.Empty(HOPCDataSourceConnection.GetOPCServerList(null, m_messageHandler));
            Assert.False(HOPCScadaFactory.NewHOPCDataSource("", ServerName).Connection.Open(m_messageHandler));
            Assert.Equal(new[] { "Warning: " + OPC.ErrorDescriptions.GetErrorDescription(unchecked((int)0x800706BA)), "Warning: " + notFound, "Error: " + notFound }, m_messageHandler.Messages);
            Assert.Contains(notFound, m_log.Text);
        }

        [Fact]
        public void NewHOPCDataSource_GivesADataSourceWithoutTables()
        {
            DataSourceBase dataSource = HOPCScadaFactory.NewHOPCDataSource("", ServerName);

            Assert.IsType<HOPCDataSourceConnection>(dataSource.Connection);
            Assert.Equal("", dataSource.TableName);
            // The data source has no tables: its TableName is empty and can't be set.
            Assert.Throws<NotSupportedException>(() => dataSource.TableName = "Table");
        }

        [Fact]
        public void TestConnection_ClosesOnlyWhatItOpened()
        {
            IDataSourceConnection connection = HOPCScadaFactory.NewHOPCDataSource("", ServerName).Connection;

            // Tested while closed, the connection is opened and closed again; tested while open,
            // it stays open.
            Assert.Equal(TestConnectionResult.Success, connection.TestConnection(m_messageHandler));
            Assert.False(connection.IsOpen);
            Assert.True(connection.Open(m_messageHandler));
            Assert.Equal(TestConnectionResult.Success, connection.TestConnection(m_messageHandler));
            Assert.True(connection.IsOpen);
        }

        [Fact]
        public void TestConnection_WithABlankOrUnknownServer_Fails()
        {
            // A blank server name stops at the pre-validation with only an information message. A
            // server without a .csv file fails on connect with 0x80040154, REGDB_E_CLASSNOTREG,
            // whose error text holds the description, the code in hex and the server name.
            Assert.Equal(TestConnectionResult.ConnectionFailed, HOPCScadaFactory.NewHOPCDataSource("", " ").Connection.TestConnection(m_messageHandler));
            Assert.Equal(TestConnectionResult.ConnectionFailed, HOPCScadaFactory.NewHOPCDataSource("", "No.Such.Server").Connection.TestConnection(m_messageHandler));

            string connectionFailed = TextManager.Current["HOPCDataSourceConnection_ConnectionFailed", OPC.ErrorDescriptions.GetErrorDescription(unchecked((int)0x80040154)) + " (0x80040154)", "No.Such.Server"];
            Assert.Equal(new[] { "Information: " + TextManager.Current["TestConnection_ConnectionPropertiesIncomplete"], "Error: " + connectionFailed }, m_messageHandler.Messages);
        }

        [Fact]
        public void OpenAndClose_CanBeRepeated()
        {
            IDataSourceConnection connection = HOPCScadaFactory.NewHOPCDataSource(Environment.MachineName, ServerName).Connection;

            Assert.True(connection.Open(m_messageHandler));
            Assert.True(connection.Open(m_messageHandler));
            connection.Close();
            Assert.False(connection.IsOpen);
            Assert.True(connection.Open(m_messageHandler));
            Assert.True(connection.IsOpen);
            // Opening logs the historian status, whose StatusString is 'Up'.
            Assert.Contains("StatusInfo.StatusString: 'Up'", m_log.Text);
        }

        [Fact]
        public void GetAvailableSignals_GivesEachItemOfTheFlatBrowse()
        {
            List<ScadaSignal> signals = OpenDataSource().GetAvailableSignals().ToList();

            // The signals come in the order the items first appear in the .csv file, each once,
            // all with an empty table name.
            Assert.Equal(new[] { "Tank.Level", "Tank.Mode", "Pump.Running", "Pump.Count", "Pump.Gap", "Fast.Signal" }, signals.Select(signal => signal.SignalName));
            Assert.All(signals, signal => Assert.Equal("", signal.TableName));
        }

        [Fact]
        public void ReadSignalValues_GivesTheRawValuesInLocalTime()
        {
            List<ISignalValue> values = Read(OpenDataSource(), "Tank.Level", 1);

            Assert.Equal(new object[] { 12.5, 13.0 }, values.Select(value => value.Value));
            // Read passes local times, and the time stamps come back in local time too.
            Assert.Equal(new[] { Start.ToLocalTime(), Start.AddMinutes(10).ToLocalTime() }, values.Select(value => value.TimeStamp));
            // Quality 192 is 0xC0, Good; quality 0 is Bad.
            Assert.Equal(new[] { SignalValueQuality.Good, SignalValueQuality.Bad }, values.Select(value => value.Quality));
        }

        [Fact]
        public void ReadSignalValues_ConvertsValuesAndQualities()
        {
            DataSourceBase dataSource = OpenDataSource();

            List<ISignalValue> modes = Read(dataSource, "Tank.Mode", 1);
            // The text "42.5" comes back as the double 42.5 while "Auto, local" stays text; its
            // comma survives because RawValue.Parse splits a line into at most five fields.
            Assert.Equal(new object[] { 42.5, "Auto, local" }, modes.Select(value => value.Value));
            // 262336 is 0x400C0: good, with an HDA flag in the high word.
            Assert.Equal(new[] { SignalValueQuality.Uncertain, SignalValueQuality.Good }, modes.Select(value => value.Quality));
            Assert.Equal(true, Assert.Single(Read(dataSource, "Pump.Running", 1)).Value);
            // The Int32 7 comes back as the double 7.0, as GetColumnDataType puts every number in
            // a Double column.
            Assert.Equal(7.0, Assert.Single(Read(dataSource, "Pump.Count", 1)).Value);
            // An EMPTY value is null, whose column type is Unknown, so the problem is logged with
            // the UnusableColumnDataType text.
            Assert.Null(Assert.Single(Read(dataSource, "Pump.Gap", 1)).Value);
            Assert.Contains(TextManager.Current["ReadSignalValues_Problem", ServerName, "Pump.Gap", TextManager.Current["UnusableColumnDataType"]], m_log.Text);
            Assert.Empty(Read(dataSource, "No.Such.Signal", 1));
            // The unknown item gets handle 0 and OPC_E_UNKNOWNITEMID, 0xC0040007, from
            // GetItemHandles, which is logged while the read gives nothing.
            Assert.Contains("(0xC0040007) when reading", m_log.Text);
        }

        [Fact]
        public void ReadSignalValues_AsksForOneValueATenMinutesAndAtLeast100()
        {
            DataSourceBase dataSource = OpenDataSource();

            // The expected counts fit a limit of one value per ten minutes of the range, at least
            // 100. One hour holds 360 values 10 s apart, capped at 100; 72 hours are 4320 minutes,
            // so 432 of the 500 values.
            Assert.Equal(100, Read(dataSource, "Fast.Signal", 1).Count);
            Assert.Equal(432, Read(dataSource, "Fast.Signal", 72).Count);
        }

        [Fact]
        public void BrowseAndRead_BeforeOpen_ReportErrorsAndGiveNothing()
        {
            DataSourceBase dataSource = HOPCScadaFactory.NewHOPCDataSource("", ServerName);

            // Before Open, CreateBrowse and GetItemHandles answer E_FAIL; the errors are logged
            // and both calls give nothing.
            Assert.Empty(dataSource.GetAvailableSignals());
            Assert.Empty(Read(dataSource, "Tank.Level", 1));
            Assert.Contains("when browsing historical server " + ServerName, m_log.Text);
            Assert.Contains("when reading historical signal item handles", m_log.Text);
            // The item handles are released after the error too.
            Assert.Contains("when releasing historical signal item handles", m_log.Text);
        }

        private DataSourceBase OpenDataSource()
        {
            DataSourceBase dataSource = HOPCScadaFactory.NewHOPCDataSource("", ServerName);
            Assert.True(dataSource.Connection.Open(m_messageHandler));
            return dataSource;
        }

        private static List<ISignalValue> Read(DataSourceBase dataSource, string signalName, int hours)
        {
            // A window of the given hours from Start, in local time; ReadRaw leaves out a value
            // exactly at the end.
            return dataSource.ReadSignalValues(signalName, Start.ToLocalTime(), Start.AddHours(hours).ToLocalTime()).ToList();
        }
        #endregion methods
    }

    internal class RecordingMessageHandler : IMessageHandler
    {
        public List<string> Messages = new List<string>();

        #region methods
        public void ShowError(string message) { Messages.Add("Error: " + message); }
        public void ShowWarning(string message) { Messages.Add("Warning: " + message); }
        public void ShowInformation(string message) { Messages.Add("Information: " + message); }
        #endregion methods
    }

    internal class RecordingTraceListener : TraceListener
    {
        public string Text = "";

        #region methods
        public override void Write(string message) { Text += message; }
        /// <summary>
        /// TraceListener.WriteLine(message, category) hands this the text "category: message", so
        /// Text holds lines such as "Error: ...".
        /// </summary>
        public override void WriteLine(string message) { Text += message + "\n"; }
        #endregion methods
    }
}
