/*
 * Command-line example: given a server, a start and end time and an optional host, it prints the
 * host's servers and a connection test result. It then opens the connection, prints each available
 * signal with its values in that range, and closes. It returns 2 on too few arguments, 1 when
 * opening fails and 0 otherwise.
 */
using System;
using System.Globalization;

using Syrofen.Support.User;

namespace Syrofen.SCADA.Domain.HOPC.Example
{
    public class Program
    {
        #region methods
        public static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("Usage: <server> <from> <to> [<host>]");
                return 2;
            }
            string hostName = args.Length > 3 ? args[3] : "";
            // Parsed with the invariant culture so an argument reads alike on any machine; an
            // unreadable time throws FormatException.
            DateTime fromDateTime = DateTime.Parse(args[1], CultureInfo.InvariantCulture);
            DateTime toDateTime = DateTime.Parse(args[2], CultureInfo.InvariantCulture);
            IMessageHandler messageHandler = new ConsoleMessageHandler();

            Console.WriteLine("Servers: " + string.Join(", ", HOPCDataSourceConnection.GetOPCServerList(hostName, messageHandler)));
            DataSourceBase dataSource = HOPCScadaFactory.NewHOPCDataSource(hostName, args[0]);
            Console.WriteLine("Test connection: " + dataSource.Connection.TestConnection(messageHandler));
            if (!dataSource.Connection.Open(messageHandler))
            {
                return 1;
            }
            foreach (ScadaSignal signal in dataSource.GetAvailableSignals())
            {
                Console.WriteLine("Signal " + signal.SignalName);
                foreach (ISignalValue signalValue in dataSource.ReadSignalValues(signal.SignalName, fromDateTime, toDateTime))
                {
                    // With the invariant culture a double such as 12.5 prints with a point
                    // everywhere, and a null value prints as an empty string.
                    Console.WriteLine("  " + signalValue.TimeStamp.ToString("yyyy-MM-dd HH:mm:ss") + "  " + signalValue.Quality + "  " + Convert.ToString(signalValue.Value, CultureInfo.InvariantCulture));
                }
            }
            dataSource.Connection.Close();
            return 0;
        }
        #endregion methods
    }

    public class ConsoleMessageHandler : IMessageHandler
    {
        #region methods
        public void ShowError(string message)
        {
            Console.WriteLine("Error: " + message);
        }

        public void ShowWarning(string message)
        {
            Console.WriteLine("Warning: " + message);
        }

        public void ShowInformation(string message)
        {
            Console.WriteLine("Information: " + message);
        }
        #endregion methods
    }
}
