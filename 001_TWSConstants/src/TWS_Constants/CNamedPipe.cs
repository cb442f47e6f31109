/*
 * Named pipe server that accepts one client connection, reads one line from it and raises
 * OnMessage with that text; SendMessage is the matching client side and writes one line to a named
 * pipe.
 */
using System;
using System.IO.Pipes;
using System.IO;

namespace TWS_Constants
{
    public class CNamedPipe:IDisposable
    {
        public event Action<string> OnMessage;

        private NamedPipeServerStream _server;

        public CNamedPipe(string name)
        {
            _server = new NamedPipeServerStream(name);
            // Waiting starts in the constructor, so subscribe to OnMessage before a client can
            // connect, or the message is read and dropped.
            _server.BeginWaitForConnection(onServerConnection, null);
        }

        private void onServerConnection(object state)
        {
            _server.EndWaitForConnection((IAsyncResult)state);
            StreamReader mStream = new StreamReader(_server);
            string message = mStream.ReadLine();
            if (OnMessage != null)
                OnMessage(message);
            mStream.Close();
        }


        public void Dispose()
        {
            // Before any client, or once the reader has closed the pipe, there is nothing to disconnect.
            try { _server.Disconnect(); } catch (InvalidOperationException) { }
            _server.Dispose();
        }

        public static void SendMessage(string pipeName, string message)
        {
            NamedPipeClientStream cli = new NamedPipeClientStream(pipeName);
            // Waits up to 10000 ms (10 s) for the server; after that Connect throws a
            // TimeoutException.
            cli.Connect(10000);
            StreamWriter writer = new StreamWriter(cli);
            writer.WriteLine(message);
            writer.Close();
            cli.Dispose();
        }
    }
}
