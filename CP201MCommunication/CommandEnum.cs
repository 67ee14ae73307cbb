namespace CP201MCommunication
{
    /// <summary>
    /// Every value the device answers to. The member names are the names on the wire, and the
    /// groups stay in this order: Helper tells them apart by range.
    /// </summary>
    public enum CommandEnum
    {
        // Answers to actions: save, factory reset, test, mute.
        S, F, TF, TDF,
        // Device: protocol version, firmware version, function, pump mode.
        CV_V, UZ, CV_F, CV_P,
        // Status.
        N, T1, T2, THERM, TP,
        // Panel.
        LED1Y, LED1G, LED2Y, LED2G, LED3Y, LED3G, LED4Y, LED4G, DISP, LEDMG, LEDPR, DIGIT1, DIGIT2, DIGIT3, POT,
        // Errors.
        E01, E02, E03, E04, E05, E06,
        // Parameters.
        P01, P02, P03, P04, P05, P06
    }

    /// <summary>
    /// Values the tool may set. Function goes as CV_F, Pump as CV_P, the rest under their own name.
    /// </summary>
    public enum SetCommand
    {
        Function, Pump, P01, P02, P03, P04, P05, P06
    }

    public enum ActionCommand
    {
        TEST, MUTE, SAVE, FR
    }

    public enum State
    {
        Disconnected, Connected
    }
}
