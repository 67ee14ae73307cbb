/*
 * Builds the lines sent to the device and keeps each in Text for Communication to write. Set and
 * Action are public for the tool, and Query stays internal for the polling round.
 */
namespace CP201MCommunication
{
    /// <summary>
    /// One line for the device: NAME? asks for a value, NAME=VALUE sets one, a bare NAME is an action.
    /// </summary>
    public class Command
    {
        internal string Text { get; private set; }

        private Command(string text)
        {
            this.Text = text;
        }

        public static Command Set(SetCommand command, string value)
        {
            switch (command)
            {
                case SetCommand.Function:
                    return new Command(CommandEnum.CV_F + "=" + value);
                case SetCommand.Pump:
                    return new Command(CommandEnum.CV_P + "=" + value);
                default:
                    // Other set values go under their own enum name, e.g. Set(SetCommand.P01,
                    // "10") gives P01=10.
                    return new Command(command + "=" + value);
            }
        }

        public static Command Action(ActionCommand command)
        {
            switch (command)
            {
                case ActionCommand.SAVE:
                    return new Command(CommandEnum.S.ToString());
                case ActionCommand.FR:
                    return new Command(CommandEnum.F.ToString());
                case ActionCommand.TEST:
                    return new Command(CommandEnum.TF.ToString());
                default:
                    // MUTE, and any value not named above, is sent as TDF.
                    return new Command(CommandEnum.TDF.ToString());
            }
        }

        /// <summary>
        /// Query(CommandEnum.T1) gives T1?.
        /// </summary>
        internal static Command Query(CommandEnum command)
        {
            return new Command(command + "?");
        }
    }
}
