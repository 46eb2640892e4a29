/*
 * Receives status notifications over a per-session named pipe on a background thread and raises
 * them as events. Run calls Receive over and over: Receive connects, asks the injected verifier
 * about the server, then reads newline-separated JSON and raises OnNotify once per line. When a
 * connection ends or anything throws, Run waits one second and connects again. Stop cancels the
 * shared token, which aborts a pending connect and ends the loop once the current Receive returns.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Security.Principal;
using System.Text.Json;
using System.Threading;
using Utility.Models;

namespace UiBridge
{
    public static class UiBridgeUtility
    {
        public static string GetNotificationPipeName()
        {
            // The session id suffix gives each logon session its own pipe name, so clients in
            // different sessions do not reach the same server.
            return "UiBridgeNotify_" + Process.GetCurrentProcess().SessionId;
        }

        public static bool VerifyPipeServer(NamedPipeClientStream pipe)
        {
            // True only when the pipe's owner SID equals LocalSystem.
            return pipe.GetAccessControl().GetOwner(typeof(SecurityIdentifier)) == new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);
        }
    }

    public class UiBridgeNotifyRecvClient
    {
        private readonly Func<string> _getPipeName;
        private readonly Func<NamedPipeClientStream, bool> _verifyPipeServer;
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();

        public event Action<Notification> OnNotify;

        public UiBridgeNotifyRecvClient(Func<string> getPipeName, Func<NamedPipeClientStream, bool> verifyPipeServer)
        {
            _getPipeName = getPipeName;
            _verifyPipeServer = verifyPipeServer;
        }

        public void Start()
        {
            new Thread(Run) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _cancellation.Cancel();
        }

        private void Run()
        {
            // WaitOne returns true once Stop cancels the token, so the first attempt runs at once
            // and later attempts are spaced one second apart until cancellation.
            do
            {
                try
                {
                    Receive();
                }
                catch (Exception)
                {
                    // Connect again.
                }
            }
            while (!_cancellation.Token.WaitHandle.WaitOne(1000));
        }

        private void Receive()
        {
            using NamedPipeClientStream pipe = new NamedPipeClientStream(".", _getPipeName(), PipeDirection.In);
            // Cancellation makes Wait throw an AggregateException, which Run catches.
            pipe.ConnectAsync(_cancellation.Token).Wait();
            // On a rejected server no data is read; Run reconnects after the one-second wait.
            if (!_verifyPipeServer(pipe))
            {
                return;
            }
            using StreamReader reader = new StreamReader(pipe);
            string line;
            // ReadLine returns null when the server closes its end, which ends this connection.
            while ((line = reader.ReadLine()) != null)
            {
                // Handlers run on the background thread. A line that is not valid JSON throws,
                // which drops the connection.
                OnNotify?.Invoke(JsonSerializer.Deserialize<Notification>(line));
            }
        }
    }
}
