using System.Windows.Controls;

namespace CPLink.Panel
{
    /// <summary>
    /// The dial: its pointer turns from -135 to +135 degrees over 0..100.
    /// </summary>
    public partial class Potentiometer : UserControl
    {
        public Potentiometer()
        {
            InitializeComponent();
        }

        public void SetTemperature(double value)
        {
            this.pointer.Angle = -135 + 270 * value / 100;
            this.valueText.Text = value.ToString("0");
        }
    }
}
