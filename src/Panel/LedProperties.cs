/*
 * Holds the four shared lamp looks, each a fill brush paired with a glow effect. The static
 * constructor builds them once and exposes them as the Green, Yellow, Red and Off instances. The
 * panel assigns these same objects to its ellipses on every frame rather than creating new ones.
 */
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace CPLink.Panel
{
    internal class LedProperties
    {
        public readonly Brush Fill;
        public readonly Effect Effect;

        public static readonly LedProperties Green;
        public static readonly LedProperties Yellow;
        public static readonly LedProperties Red;
        public static readonly LedProperties Off;

        public LedProperties(Brush fill, Effect effect)
        {
            this.Fill = fill;
            this.Effect = effect;
        }

        /// <summary>
        /// Each glow uses ShadowDepth 0, so the shadow is not offset and spreads evenly around the
        /// ellipse as a halo with blur radius 10.
        /// </summary>
        static LedProperties()
        {
            GradientStopCollection greenStops = new GradientStopCollection()
            {
                new GradientStop(Colors.White, 0.0),
                new GradientStop(Color.FromRgb(180, 255, 0), 0.5),
                new GradientStop(Colors.Lime, 1.0),
            };
            RadialGradientBrush greenFill = new RadialGradientBrush(greenStops);
            DropShadowEffect green = new DropShadowEffect();
            {
                green.Color = Color.FromRgb(0xca, 0xff, 0xca);
                green.BlurRadius = 10;
                green.ShadowDepth = 0;
            };
            Green = new LedProperties(greenFill,green);

            // This constructor puts white at the centre (offset 0) and the amber colour at the
            // edge (offset 1).
            RadialGradientBrush yellowFill = new RadialGradientBrush(Colors.White, Color.FromRgb(0xf0, 0xd0, 0x00));
            DropShadowEffect yellow = new DropShadowEffect();
            {
                yellow.Color = Color.FromRgb(0xff, 0xff, 0xca);
                yellow.BlurRadius = 10;
                yellow.ShadowDepth = 0;
            };
            Yellow = new LedProperties(yellowFill, yellow);

            GradientStopCollection redStops = new GradientStopCollection()
            {
                new GradientStop(Color.FromRgb(0xff, 0xec, 0xac), 0.0),
                new GradientStop(Colors.Red, 1.0),
                new GradientStop(Color.FromRgb(0xff, 0xc5, 0x00), 0.28),
            };
            RadialGradientBrush redFill = new RadialGradientBrush(redStops);
            DropShadowEffect red = new DropShadowEffect();
            {
                red.Color = Color.FromRgb(0xff, 0xca, 0xca);
                red.BlurRadius = 10;
                red.ShadowDepth = 0;
            };
            Red = new LedProperties(redFill, red);

            // Off pairs the shared grey brush with a null effect, so applying it strips any glow.
            Off = new LedProperties(Brushes.Gray, null);
        }
    }
}
