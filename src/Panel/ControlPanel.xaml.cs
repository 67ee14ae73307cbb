/*
 * Drives a simulated panel of lamps and a segment display from text commands. InvokeAction parses
 * a hex byte for each command and stores it as an eight-step blink pattern for a lamp. A
 * BackgroundWorker started by the constructor loops every 125 ms. On each pass it tests every
 * pattern against a single-bit cursor that walks from bit 7 down to bit 0, packs the resulting
 * LedProperties into a ProgressUpdate and reports it. The progress handler queues that frame on
 * the captured dispatcher, where each ellipse gets its fill and glow.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Threading;

namespace CPLink.Panel
{
    public partial class ControlPanel : UserControl
    {
        #region Color Fields
        /// <summary>
        /// Each lamp has a yellow and a green eight-bit blink pattern; a set bit lights that colour
        /// during the matching 125 ms step, so 0xFF is steady on, 0x00 is dark, and 0xF0 is on for
        /// half a second then off for half a second.
        /// </summary>
        private byte led1y = 0;
        private byte led1g = 0;
        private byte led2y = 0;
        private byte led2g = 0;
        private byte led3y = 0;
        private byte led3g = 0;
        private byte led4y = 0;
        private byte led4g = 0;

        private RadialGradientBrush yellow;
        private RadialGradientBrush green;
        private SolidColorBrush off;
        private RadialGradientBrush red;


        private DropShadowEffect greenEffect;
        private DropShadowEffect yellowEffect;
        private DropShadowEffect redEffect;
        #endregion



        #region Properties
        /// <summary>
        /// Exposes the XAML mute button so code outside the control can reach it.
        /// </summary>
        public Button MUTE
        {
            get { return muteButton; }
        }

        public Button TEST
        {
            get { return testButton; }
        }

        /// <summary>
        /// Each setter takes the lamp's lock before storing the pattern; the worker picks up the
        /// new pattern on a following pass, so a change shows within a tick or two.
        /// </summary>
        public byte Led1Y
        {
            set
            {
                lock (led1Lock)
                {
                    if (led1y != value)
                    {
                        led1y = value;
                    }
                }
            }
        }

        public byte Led1G
        {
            set
            {
                lock (led1Lock)
                {
                    if (led1g != value)
                    {
                        led1g = value;
                    }
                }
            }
        }

        public byte Led2Y
        {
            set
            {
                lock (led2Lock)
                {
                    if (led2y != value)
                    {
                        led2y = value;
                    }
                }
            }
        }

        public byte Led2G
        {
            set
            {
                lock (led2Lock)
                {
                    if (led2g != value)
                    {
                        led2g = value;
                    }
                }
            }
        }

        public byte Led3Y
        {
            set
            {
                lock (led3Lock)
                {
                    if (led3y != value)
                    {
                        led3y = value;
                    }
                }
            }
        }

        public byte Led3G
        {
            set
            {
                lock (led3Lock)
                {
                    if (led3g != value)
                    {
                        led3g = value;
                    }
                }
            }
        }

        public byte Led4Y
        {
            set
            {
                lock (led4Lock)
                {
                    if (led4y != value)
                    {
                        led4y = value;
                    }
                }
            }
        }

        public byte Led4G
        {
            set
            {
                lock (led4Lock)
                {
                    if (led4g != value)
                    {
                        led4g = value;
                    }
                }
            }
        }

        /// <summary>
        /// Blink pattern for the segment display; it is read only when a DISP command arrives,
        /// through GetSegmentAction, not by the worker loop.
        /// </summary>
        public byte Display
        {
            set
            {
                lock (displayLock)
                {
                    this.disp = value;
                }
            }
        }

        public byte PlusLed
        {
            set
            {
                lock (plusLedLock)
                {
                    this.plusLed = value;
                }
            }
        }

        /// <summary>
        /// Uses plusLedLock, the same lock as PlusLed, so the plus and minus patterns are written
        /// under one lock.
        /// </summary>
        public byte MinusLed
        {
            set
            {
                lock (plusLedLock)
                {
                    this.minusLed = value;
                }
            }
        }
        #endregion

        public ControlPanel()
        {
            // The dispatcher is captured on the constructing thread and later used to apply each
            // frame to the ellipses.
            dispatcher = Application.Current.Dispatcher;
            InitializeComponent();

            // Creating one runs the static constructor here, so the shared lamp brushes belong to
            // the UI thread and not to the worker that first reads them.
            LedProperties dummy = new LedProperties(null, null);

            // The worker starts at once, so blinking begins as soon as the control is built; its
            // loop reads the pattern fields that InvokeAction writes.
            backgroundWorker = new BackgroundWorker();
            {
                backgroundWorker.DoWork += backgroundWorker_DoWork;
                backgroundWorker.ProgressChanged += backgroundWorker_ProgressChanged;
                backgroundWorker.WorkerReportsProgress = true;
                backgroundWorker.RunWorkerAsync();
            }


        }

        #region Threading + Update

        /// <summary>
        /// Do a background thread to grab the data and update the panel safly
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // One frame per pass: sample every lamp at the current cursor bit, advance the cursor,
            // report, then sleep 125 ms; eight passes cover all bits, so each pattern repeats
            // about once a second. The loop has no exit and checks no cancellation flag.
            while (true)
            {

                ProgressUpdate update = new ProgressUpdate();
                {
                    update.LED1 = GetLedProperties(led1y, led1g);
                    update.LED2 = GetLedProperties(led2y, led2g);
                    update.LED3 = GetLedProperties(led3y, led3g);
                    update.LED4 = GetLedProperties(led4y, led4g);

                    update.LEDplus = GetPlusMinusLedProperties(Led.LedPlus);
                    update.LEDminus = GetPlusMinusLedProperties(Led.LedMinus);
                }
                // Trace: 128, 64, 32, 16, 8, 4, 2, 1, then 1 shifts to 0 and is reset to 128; this
                // pass's lamps were already sampled with the old value, so the first frame uses
                // bit 7.
                blinkCursor >>= 1; //shift the bit to the right on every iteration
                if (blinkCursor == 0)
                {
                    blinkCursor = 128;
                }

                backgroundWorker.ReportProgress(0, update);
                Thread.Sleep(125);
            }
        }

        /// <summary>
        /// The plus lamp shows red and the minus lamp green when their pattern has the cursor bit
        /// set, otherwise the grey Off look.
        /// </summary>
        private LedProperties GetPlusMinusLedProperties(Led ledType)
        {
            switch (ledType)
            {
                case Led.LedPlus:
                    if ((blinkCursor & plusLed) != 0)
                        return LedProperties.Red;
                    else
                        return LedProperties.Off;

                case Led.LedMinus:
                    if ((blinkCursor & minusLed) != 0)
                        return LedProperties.Green;
                    else
                        return LedProperties.Off;

                default:
                    throw new Exception("Unknown Led");
            }
        }

        /// <summary>
        /// Yellow is tested first, so when both patterns have the current bit set the lamp shows
        /// yellow; for example yellow 0x80 with green 0xFF gives yellow on step one and green on
        /// the other seven.
        /// </summary>
        private LedProperties GetLedProperties(byte byteY, byte byteG)
        {
            if ((blinkCursor & byteY) != 0)
                return LedProperties.Yellow;
            if ((blinkCursor & byteG) != 0)
                return LedProperties.Green;
            else
                return LedProperties.Off;
        }



        /// <summary>
        /// Chooses TurnOn or TurnOff from the display pattern's bit at the cursor position current
        /// at the moment of the call; the only caller invokes the result straight away.
        /// </summary>
        private Action GetSegmentAction()
        {
            Action action = null;
            if ((blinkCursor & disp) != 0)
            {
                action = () => segmentsDisplayArray.TurnOn();
            }
            else
                action = () => segmentsDisplayArray.TurnOff();

            return action;
        }

        /// <summary>
        /// Dispatches a trigger witht he required information to update the panel.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void backgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {

            // Only ProgressUpdate frames from DoWork are applied; any other user state is ignored.
            if (e.UserState is ProgressUpdate)
            {
                ProgressUpdate update = (ProgressUpdate)e.UserState;
                // Queued at DataBind priority rather than run inline; the lambda captures this
                // frame's update, and its six assignments touch only LED1 to LED6.
                dispatcher.BeginInvoke(new Action(() =>
                    {
                        SetLedProperties(LED1, update.LED1);
                        SetLedProperties(LED2, update.LED2);
                        SetLedProperties(LED3, update.LED3);
                        SetLedProperties(LED4, update.LED4);

                        SetPlusMinusProperties(Led.LedPlus, update.LEDplus);
                        SetPlusMinusProperties(Led.LedMinus, update.LEDminus);
                    }
                    ), DispatcherPriority.DataBind);
            }
        }

        /// <summary>
        /// Fill and effect are always set together so the glow matches the current colour.
        /// </summary>
        private void SetLedProperties(Ellipse LED, LedProperties properties)
        {
            LED.Fill = properties.Fill;
            LED.Effect = properties.Effect;
        }

        /// <summary>
        /// LED5 is the plus lamp and LED6 the minus lamp; any other value changes nothing.
        /// </summary>
        private void SetPlusMinusProperties(Led led, LedProperties properties)
        {
            switch (led)
            {
                case Led.LedPlus:
                    {
                        SetLedProperties(LED5, properties);
                        break;
                    }

                case Led.LedMinus:
                    {
                        SetLedProperties(LED6, properties);
                        break;
                    }
            }
        }
        #endregion

        /// <summary>
        /// Maps a command name to a panel change; names match case-sensitively, unknown names do
        /// nothing, and values are hex bytes, so "80" is 128 and "FF" is 255. Any exception, such
        /// as a value that is not hex, is null or exceeds FF, is caught and discarded, so a bad
        /// command reports no error.
        /// </summary>
        public void InvokeAction(String actor, String value)
        {
            try
            {
                switch (actor)
                {
                    case "LED1Y": //change the yellow colour of LED 1
                        {
                            this.Led1Y = byte.Parse(value, NumberStyles.HexNumber);
                            break;
                        }
                    case "LED1G": //change the green colour of LED 1
                        {
                            this.Led1G = byte.Parse(value, NumberStyles.HexNumber);
                            break;
                        }
                    case "LED2Y": //change the yellow colour of LED 2
                        {
                            this.Led2Y = byte.Parse(value, NumberStyles.HexNumber);
                            break;
                        }
                    case "LED2G": //change the green colour of LED 2
                        {
                            this.Led2G = byte.Parse(value, NumberStyles.HexNumber);
                            break;
                        }
                    case "LED3Y": //change the yellow colour of LED 3
                        {
                            this.Led3Y = byte.Parse(value, NumberStyles.HexNumber);
                            break;
                        }
                    case "LED3G": //change the green colour of LED 3
                        {
                            this.Led3G = byte.Parse(value, NumberStyles.HexNumber);
                            break;
                        }
                    case "LED4Y": //change the yellow colour of LED 4
                        {
                            this.Led4Y = byte.Parse(value, NumberStyles.HexNumber);
                            break;
                        }
                    case "LED4G": //change the green colour of LED 4
                        {
                            this.Led4G = byte.Parse(value, NumberStyles.HexNumber);
                            break;
                        }
                    case "DISP": //write the data to the speed display
                        {
                            this.Display = byte.Parse(value, NumberStyles.HexNumber);
                            // Applies the display on/off once, using the cursor bit current right
                            // now; nothing refreshes the display afterwards until another DISP
                            // command arrives.
                            GetSegmentAction().Invoke();
                            break;
                        }
                    case "LEDMG": //write the data to the - led on the panel
                        {
                            this.MinusLed = byte.Parse(value, NumberStyles.HexNumber);
                            break;
                        }
                    case "LEDPR": //write the data to the + led on the panel
                        {
                            this.PlusLed = byte.Parse(value, NumberStyles.HexNumber);
                            break;
                        }
                    case "DIGIT1": //write the data to the first digit segment array on the speed display
                        {
                            // Digit values go straight to the display element and do not pass
                            // through the blink cursor.
                            this.segmentsDisplayArray.Display1.DisplayDigit(byte.Parse(value, NumberStyles.HexNumber));
                            break;
                        }
                    case "DIGIT2":
                        {
                            this.segmentsDisplayArray.Display2.DisplayDigit(byte.Parse(value, NumberStyles.HexNumber));
                            break;
                        }
                    case "DIGIT3":
                        {
                            this.segmentsDisplayArray.Display3.DisplayDigit(byte.Parse(value, NumberStyles.HexNumber));
                            break;
                        }
                    case "POT":
                        {
                            // TryParseDefault is given 50 as its fallback value.
                            this.pot.SetTemperature(CPLink.Helper.TryParseDefault(value, 50d));
                            break;
                        }
                }
            }
            catch (Exception)
            { }
        }
        /// <summary>
        /// Hidden keeps the control's layout space, unlike Collapsed.
        /// </summary>
        public void ChangePotVisibility(bool visible)
        {
            if (visible)
            {
                pot.Visibility = Visibility.Visible;
            }
            else
            {
                pot.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Each lamp pair has its own lock; the plus and minus patterns share one.
        /// </summary>
        private readonly object led1Lock = new object();
        private readonly object led2Lock = new object();
        private readonly object led3Lock = new object();
        private readonly object led4Lock = new object();
        private readonly object displayLock = new object();
        private readonly object plusLedLock = new object();

        /// <summary>
        /// Single set bit marking the current step of every blink pattern; it starts at bit 7 and
        /// only the worker loop advances it.
        /// </summary>
        private byte blinkCursor = 128;

        private byte disp = 0;
        private byte plusLed = 0;
        private byte minusLed = 0;

        private BackgroundWorker backgroundWorker;
        private Dispatcher dispatcher;
        private const double RADIUS = 10d;
    }
}
