/*
 * Sorts CommandEnum members into groups by comparing them with each group's first and last member,
 * so it depends on the enum's declared order.
 */
using System;

namespace CP201MCommunication
{
    /// <summary>
    /// Tells the groups of CommandEnum apart by the order of its members.
    /// </summary>
    public static class Helper
    {
        public static bool IsParameter(CommandEnum command)
        {
            return command >= CommandEnum.P01 && command <= CommandEnum.P06;
        }

        public static bool IsError(CommandEnum command)
        {
            return command >= CommandEnum.E01 && command <= CommandEnum.E06;
        }

        public static bool IsPanel(CommandEnum command)
        {
            return command >= CommandEnum.LED1Y && command <= CommandEnum.POT;
        }

        public static SetCommand ToSetCommandEnum(CommandEnum command)
        {
            // Throws for a member with no SetCommand of the same name; only P01..P06 share names.
            return (SetCommand)Enum.Parse(typeof(SetCommand), command.ToString());
        }
    }
}
