using System;
using System.Collections.Concurrent;
using System.IO.Ports;
using System.Linq;
using System.Threading;

namespace CP201MCommunication
{
    public class AnswerReceivedEventArgs : EventArgs
    {
        public bool Success { get; private set; }
        public CommandEnum AnswerTo { get; private set; }
        public string Value { get; private set; }

        public AnswerReceivedEventArgs(bool success, CommandEnum answerTo, string value)
        {
            this.Success = success;
            this.AnswerTo = answerTo;
            this.Value = value;
        }
    }

    public class StateChangedEventArgs : EventArgs
    {
        public State State { get; private set; }

        public StateChangedEventArgs(State state)
        {
            this.State = state;
        }
    }

    /// <summary>
    /// The serial link to the device (9600 baud, 8N1, lines ending in CR LF). One background thread
    /// finds the device, sends the queued commands and polls every value in turn; events are posted
    /// to the synchronization context of the thread that created the link, when it has one.
    /// </summary>
    public class Communication
    {
        /// <summary>
        /// Names the port to use instead of searching every port, e.g. the end of a virtual pair.
        /// </summary>
        public const string PortVariable = "CP201M_PORT";

        private const int Timeout = 1000;
        private const int Pause = 1000;

        // One round of queries: every value from the protocol version on.
        private static readonly CommandEnum[] Round = Enum.GetValues(typeof(CommandEnum)).Cast<CommandEnum>().Where(c => c >= CommandEnum.CV_V).ToArray();

        private readonly SynchronizationContext context;
        private readonly ConcurrentQueue<Command> queue = new ConcurrentQueue<Command>();

        public event EventHandler<AnswerReceivedEventArgs> AnswerReceived;
        public event EventHandler<StateChangedEventArgs> StateChanged;

        public Communication()
        {
            this.context = SynchronizationContext.Current;
        }

        public void Initialize()
        {
            Thread thread = new Thread(this.Run);
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Queues a command; it goes out before the next query of the round.
        /// </summary>
        public void Execute(Command command)
        {
            this.queue.Enqueue(command);
        }

        private void Run()
        {
            this.ChangeState(State.Disconnected);
            while (true)
            {
                SerialPort port = this.Connect();
                if (port == null)
                {
                    Thread.Sleep(Pause);
                    continue;
                }
                try
                {
                    for (int next = 0; ; )
                    {
                        Command command;
                        if (!this.queue.TryDequeue(out command))
                        {
                            command = Command.Query(Round[next]);
                            next = (next + 1) % Round.Length;
                        }
                        this.Raise(Transfer(port, command));
                    }
                }
                catch (Exception)
                {
                    // No answer in time, or the port is gone.
                }
                port.Close();
                this.ChangeState(State.Disconnected);
                Thread.Sleep(Pause);
            }
        }

        /// <summary>
        /// The device is the port that answers CV_V? with its version.
        /// </summary>
        private SerialPort Connect()
        {
            string named = Environment.GetEnvironmentVariable(PortVariable);
            foreach (string name in named != null ? new[] { named } : SerialPort.GetPortNames())
            {
                SerialPort port = new SerialPort(name, 9600, Parity.None, 8, StopBits.One);
                port.NewLine = "\r\n";
                port.ReadTimeout = Timeout;
                port.WriteTimeout = Timeout;
                try
                {
                    port.Open();
                    port.DiscardInBuffer();
                    AnswerReceivedEventArgs answer = Transfer(port, Command.Query(CommandEnum.CV_V));
                    if (answer != null && answer.AnswerTo == CommandEnum.CV_V && answer.Value != null)
                    {
                        this.ChangeState(State.Connected);
                        this.Raise(answer);
                        return port;
                    }
                }
                catch (Exception)
                {
                }
                port.Close();
            }
            return null;
        }

        private static AnswerReceivedEventArgs Transfer(SerialPort port, Command command)
        {
            port.WriteLine(command.Text);
            return Parse(port.ReadLine().Trim());
        }

        /// <summary>
        /// NAME=VALUE is a value, a bare NAME a done set or action, NAME! a refusal; null for a name
        /// that is not a CommandEnum.
        /// </summary>
        internal static AnswerReceivedEventArgs Parse(string line)
        {
            bool success = !line.EndsWith("!");
            string[] parts = line.TrimEnd('!').Split(new[] { '=' }, 2);
            if (!Enum.IsDefined(typeof(CommandEnum), parts[0]))
            {
                return null;
            }
            return new AnswerReceivedEventArgs(success, (CommandEnum)Enum.Parse(typeof(CommandEnum), parts[0]), parts.Length > 1 ? parts[1] : null);
        }

        private void ChangeState(State state)
        {
            this.Post(() => this.StateChanged?.Invoke(this, new StateChangedEventArgs(state)));
        }

        private void Raise(AnswerReceivedEventArgs answer)
        {
            if (answer != null)
            {
                this.Post(() => this.AnswerReceived?.Invoke(this, answer));
            }
        }

        private void Post(Action action)
        {
            if (this.context != null)
            {
                this.context.Post(_ => action(), null);
            }
            else
            {
                action();
            }
        }
    }
}
