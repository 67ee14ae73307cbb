// A plain stand-in for the CP-201M controller, not the device or its firmware: it answers the
// tool's line protocol on a serial port from a table of values, so that CP-Link can be run and
// tested without the hardware.
// Usage: CP201MDevice PORT [VERSION]. Lines typed as NAME=VALUE on standard input change the table.
using System.Collections.Concurrent;
using System.IO.Ports;

if (args.Length < 1)
{
    Console.Error.WriteLine("usage: CP201MDevice PORT [VERSION]");
    return 2;
}
string version = args.Length > 1 ? args[1] : "3";
var parameterDefaults = new Dictionary<string, string>
{
    ["P01"] = "8", ["P02"] = "3", ["P03"] = "70", ["P04"] = "0", ["P05"] = "30", ["P06"] = "50",
};
// Panel bytes are blink patterns (lamps) or segments a..g and the dot (digits), in hex.
var table = new ConcurrentDictionary<string, string>(parameterDefaults)
{
    ["CV_V"] = version, ["UZ"] = "1.04", ["CV_F"] = "F1", ["CV_P"] = "N1",
    ["N"] = "1450", ["T1"] = "45.5", ["T2"] = "38.0", ["THERM"] = "0", ["TP"] = "21.5",
    ["LED1Y"] = "00", ["LED1G"] = "FF", ["LED2Y"] = "00", ["LED2G"] = "AA", ["LED3Y"] = "F0", ["LED3G"] = "00",
    ["LED4Y"] = "00", ["LED4G"] = "00", ["DISP"] = "FF", ["LEDMG"] = "00", ["LEDPR"] = "00",
    ["DIGIT1"] = "06", ["DIGIT2"] = "5B", ["DIGIT3"] = "3F", ["POT"] = "50",
    ["E01"] = "0", ["E02"] = "0", ["E03"] = "0", ["E04"] = "0", ["E05"] = "0", ["E06"] = "0",
};

string Answer(string line)
{
    if (line.EndsWith('?'))
    {
        string name = line[..^1];
        return table.TryGetValue(name, out string? value) ? name + "=" + value : name + "!";
    }
    string[] parts = line.Split('=', 2);
    if (parts.Length == 2)
    {
        bool settable = parameterDefaults.ContainsKey(parts[0]) || (version == "3" && (parts[0] == "CV_F" || parts[0] == "CV_P"));
        if (!settable)
        {
            return parts[0] + "!";
        }
        table[parts[0]] = parts[1];
        return parts[0];
    }
    switch (line)
    {
        case "F":
            foreach (var parameter in parameterDefaults)
            {
                table[parameter.Key] = parameter.Value;
            }
            return line;
        case "S":
        case "TF":
        case "TDF":
            return line;
        default:
            return line + "!";
    }
}

using var port = new SerialPort(args[0], 9600, Parity.None, 8, StopBits.One) { NewLine = "\r\n" };
port.Open();
new Thread(() =>
{
    string? line;
    while ((line = Console.ReadLine()) != null)
    {
        string[] parts = line.Split('=', 2, StringSplitOptions.TrimEntries);
        if (parts.Length == 2)
        {
            table[parts[0]] = parts[1];
        }
    }
}) { IsBackground = true }.Start();
Console.WriteLine($"CP-201M stand-in, version {version}, on {args[0]}");
while (true)
{
    port.WriteLine(Answer(port.ReadLine().Trim()));
}
