/*
 * Carries one frame of lamp looks, four lamps plus the plus and minus lamps, from the worker
 * thread to the UI.
 */
namespace CPLink.Panel
{
    internal class ProgressUpdate
    {
        public LedProperties LED1 { get; set; }
        public LedProperties LED2 { get; set; }
        public LedProperties LED3 { get; set; }
        public LedProperties LED4 { get; set; }
        public LedProperties LEDminus { get; set; }
        public LedProperties LEDplus { get; set; }
    }
}
