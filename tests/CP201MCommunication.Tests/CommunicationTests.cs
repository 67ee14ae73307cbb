/*
 * Runs Communication end to end against the CP201MDevice program over a socat pseudo-terminal
 * pair, and checks Helper's grouping against the member names. Events land in blocking
 * collections, and Next skips items until one matches, so each check waits for its answer among
 * the polling traffic.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using CP201MCommunication;
using Xunit;

namespace CP201MCommunication.Tests
{
    public class CommunicationTests
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(15);

        /// <summary>
        /// Takes items until one matches, within 15 seconds counted from the call; items passed
        /// over are dropped.
        /// </summary>
        private static T Next<T>(BlockingCollection<T> items, Func<T, bool> match)
        {
            DateTime end = DateTime.UtcNow + Wait;
            T item;
            // The wait is clamped at zero because TryTake throws on a negative timeout.
            while (items.TryTake(out item, end - DateTime.UtcNow > TimeSpan.Zero ? end - DateTime.UtcNow : TimeSpan.Zero))
            {
                if (match(item))
                {
                    return item;
                }
            }
            throw new TimeoutException("no matching item");
        }

        private static Process Start(string file, string arguments)
        {
            return Process.Start(new ProcessStartInfo(file, arguments) { RedirectStandardInput = true, RedirectStandardOutput = true });
        }

        [Fact]
        public void FindsTheDeviceMirrorsItAndSendsCommands()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            string device = Path.Combine(folder, "device"), tool = Path.Combine(folder, "tool");
            // Links two pseudo-terminals so the device program reads one end and Communication the
            // other.
            Process socat = Start("socat", $"pty,raw,echo=0,link={device} pty,raw,echo=0,link={tool}");
            SpinWait.SpinUntil(() => File.Exists(device) && File.Exists(tool), Wait);
            // Version 1 refuses Function and Pump from the tool.
            Process standIn = Start("dotnet", $"{Path.Combine(AppContext.BaseDirectory, "CP201MDevice.dll")} {device} 1");
            try
            {
                // The device program prints one line once its port is open.
                standIn.StandardOutput.ReadLine();
                // Points Connect at the tool end instead of searching every port.
                Environment.SetEnvironmentVariable(Communication.PortVariable, tool);
                // Without a context, Post invokes handlers on the background thread at once.
                SynchronizationContext.SetSynchronizationContext(null);
                var states = new BlockingCollection<State>();
                var answers = new BlockingCollection<AnswerReceivedEventArgs>();
                var communication = new Communication();
                communication.StateChanged += (s, e) => states.Add(e.State);
                communication.AnswerReceived += (s, e) => answers.Add(e);
                communication.Initialize();

                // Run reports Disconnected first, then Connected once CV_V? is answered.
                Assert.Equal(State.Disconnected, Next(states, s => true));
                Assert.Equal(State.Connected, Next(states, s => true));
                Assert.Equal("1", Next(answers, a => a.AnswerTo == CommandEnum.CV_V).Value);
                Assert.Equal("45.5", Next(answers, a => a.AnswerTo == CommandEnum.T1).Value);
                Assert.Equal("8", Next(answers, a => a.AnswerTo == CommandEnum.P01).Value);

                // The queued set goes out before the next query; the device answers a bare P01
                // with no value, and a later poll reads the new value.
                communication.Execute(Command.Set(SetCommand.P01, "10"));
                AnswerReceivedEventArgs done = Next(answers, a => a.AnswerTo == CommandEnum.P01);
                Assert.True(done.Success);
                Assert.Null(done.Value);
                Assert.Equal("10", Next(answers, a => a.AnswerTo == CommandEnum.P01).Value);

                foreach (ActionCommand action in new[] { ActionCommand.SAVE, ActionCommand.FR, ActionCommand.TEST, ActionCommand.MUTE })
                {
                    communication.Execute(Command.Action(action));
                }
                // Actions answer in queue order; MUTE is sent as TDF.
                Assert.Equal(new[] { CommandEnum.S, CommandEnum.F, CommandEnum.TF, CommandEnum.TDF },
                    Enumerable.Range(0, 4).Select(i => Next(answers, a => a.Value == null && a.Success).AnswerTo));
                // F restores the parameter defaults, so P01 reads 8 again.
                Assert.Equal("8", Next(answers, a => a.AnswerTo == CommandEnum.P01).Value);

                communication.Execute(Command.Set(SetCommand.Pump, "N2"));
                // Version 1 answers CV_P! to the set, which Parse turns into a failed answer with
                // no value.
                Assert.False(Next(answers, a => a.AnswerTo == CommandEnum.CV_P && a.Value == null).Success);

                socat.Kill();
                // Killing socat removes the port, so a transfer throws and Run reports
                // Disconnected.
                Assert.Equal(State.Disconnected, Next(states, s => true));
            }
            finally
            {
                standIn.Kill();
                if (!socat.HasExited)
                {
                    socat.Kill();
                }
            }
        }

        [Fact]
        public void HelperTellsTheGroupsApart()
        {
            foreach (CommandEnum command in Enum.GetValues<CommandEnum>())
            {
                string name = command.ToString();
                Assert.Equal(name.StartsWith("P0"), Helper.IsParameter(command));
                Assert.Equal(name.StartsWith("E0"), Helper.IsError(command));
                // Panel members are the LED lamps, DISP, DIGIT1..3 and POT; the prefix DI matches
                // both DISP and the digits.
                Assert.Equal(name.StartsWith("LED") || name.StartsWith("DI") || name == "POT", Helper.IsPanel(command));
                if (Helper.IsParameter(command))
                {
                    Assert.Equal(name, Helper.ToSetCommandEnum(command).ToString());
                }
            }
        }
    }
}
