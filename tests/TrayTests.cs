/*
 * Tests the mutex blocker, the settings file and console launch, and the pipe client end to end.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using UiBridge;
using Utility;
using Utility.Models;
using Xunit;

namespace Tests
{
    public class TrayTests
    {
        [Fact]
        public void SecondInstanceIsBlockedUntilFirstStops()
        {
            // A fresh GUID keeps this mutex name apart from any other mutex.
            string name = Guid.NewGuid().ToString();
            MultiInstanceBlocker first = new MultiInstanceBlocker(name);
            MultiInstanceBlocker second = new MultiInstanceBlocker(name);
            Assert.True(first.Start());
            Assert.False(second.Start());
            // The second blocker never owned the mutex, so Stop reports false.
            Assert.False(second.Stop());
            Assert.True(first.Stop());
            // Both handles have been closed by now, so this Start creates the mutex anew.
            Assert.True(second.Start());
        }

        [Fact]
        public void SettingsGateLaunchAndConsoleStarts()
        {
            // A new empty working directory ensures no settings file exists at first.
            Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
            Assert.True(ConsoleSettingUtility.IsAllowToLaunch());
            Assert.Equal(ConsoleModeType.Managed, new ConsoleMode().Mode);
            File.WriteAllText("ConsoleSetting.json", "{\"AllowToLaunch\": false, \"Mode\": \"Self\"}");
            Assert.False(ConsoleSettingUtility.IsAllowToLaunch());
            Assert.Equal(ConsoleModeType.Self, new ConsoleMode().Mode);

            // No console executable exists yet, so this call should launch nothing.
            ConsoleUtility.LaunchConsole();
            string console = Path.Combine(AppContext.BaseDirectory, PathUtility.ConsoleExeName);
            // A shell script posing as the executable. The child inherits the working directory,
            // so its marker file lands in the temporary folder.
            File.WriteAllText(console, "#!/bin/sh\ntouch launched\n");
            File.SetUnixFileMode(console, UnixFileMode.UserRead | UnixFileMode.UserExecute);
            ConsoleUtility.LaunchConsole();
            // Polls for up to ten seconds for the script's marker file.
            bool launched = SpinWait.SpinUntil(() => File.Exists("launched"), 10000);
            File.Delete(console);
            Assert.True(launched);
        }

        [Fact]
        public void PipeLinesBecomeNotifications()
        {
            BlockingCollection<Notification> received = new BlockingCollection<Notification>();
            using NamedPipeServerStream server = new NamedPipeServerStream(UiBridgeUtility.GetNotificationPipeName());
            // The verifier accepts any server, so no LocalSystem owner is needed.
            UiBridgeNotifyRecvClient client = new UiBridgeNotifyRecvClient(UiBridgeUtility.GetNotificationPipeName, pipe => true);
            client.OnNotify += received.Add;
            client.Start();
            // Blocks until the client's background thread connects.
            server.WaitForConnection();
            // Two lines produce two notifications, each with a single field set.
            server.Write("{\"AgentStatus\":\"Online\"}\n{\"ProtectionStatus\":\"Protected\"}\n"u8);
            Assert.True(received.TryTake(out Notification first, 10000));
            Assert.True(received.TryTake(out Notification second, 10000));
            client.Stop();
            Assert.Equal(AgentStatus.Online, first.AgentStatus);
            Assert.Null(first.ProtectionStatus);
            Assert.Equal(OverallProtectionStatus.Status.Protected, second.ProtectionStatus);
            Assert.Null(second.AgentStatus);
        }
    }
}
