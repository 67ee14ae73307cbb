using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace CPLink.Panel
{
    /// <summary>
    /// One digit of the display: seven segments a..g and the dot.
    /// </summary>
    public partial class SevenSegment : UserControl
    {
        private readonly Shape[] segments;

        public SevenSegment()
        {
            InitializeComponent();
            this.segments = new Shape[] { A, B, C, D, E, F, G, DP };
            this.DisplayDigit(0);
        }

        /// <summary>
        /// Lights one segment per bit: bit 0 is a, bit 6 is g, bit 7 the dot.
        /// </summary>
        public void DisplayDigit(byte value)
        {
            for (int i = 0; i < this.segments.Length; i++)
            {
                this.segments[i].Fill = (value & (1 << i)) != 0 ? Brushes.Red : Brushes.DimGray;
            }
        }
    }
}
