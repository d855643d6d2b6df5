/*
 * A self-sizing control that hosts one auto-sized Label, with a font and height chosen from Size2.
 * Each size pairs a regular primary font with a bold symbol font of the same height, stepping down
 * from 24 to 14 pixels in 2-pixel steps. The inner label sets neither Font nor ForeColor, so it
 * inherits both from this control.
 */
using System.Windows.Forms;
using System.Drawing;

namespace till.runtime
{
    // custom label

    public class SizedLabel : UserControl
    {
        public readonly Label TextLabel;

        /// <summary>
        /// Trims on read, so any leading or trailing spaces that were set are not returned.
        /// </summary>
        internal string Content { get { return TextLabel.Text.Trim(); } set { TextLabel.Text = value; } }

        public SizedLabel(int x, int y, string text, Size2 size = Size2.Small, Color color = default(Color))
        {
            // GrowAndShrink lets the control resize to fit the label in both directions.
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Left = x;
            Top = y;
            BackColor = Color.Transparent;

            // sets font and height

            ForeColor = color == default(Color) ? AppSettings.DarkSlate : color;
            switch (size)
            {
                case Size2.Large:
                    Font = AppSettings.PrimaryFontXL;
                    Height = 24;
                    break;

                case Size2.ExtraLarge:
                    Font = AppSettings.SymbolFontXLBold;
                    Height = 24;
                    break;

                case Size2.Medium:
                    Font = AppSettings.PrimaryFontL;
                    Height = 22;
                    break;

                case Size2.ExtraMedium:
                    Font = AppSettings.SymbolFontLBold;
                    Height = 22;
                    break;

                case Size2.Small:
                    Font = AppSettings.PrimaryFontS;
                    Height = 20;
                    break;

                case Size2.ExtraSmall:
                    Font = AppSettings.SymbolFontSBold;
                    Height = 20;
                    break;

                case Size2.Tiny:
                    Font = AppSettings.PrimaryFontXS;
                    Height = 18;
                    break;

                case Size2.Micro:
                    Font = AppSettings.SymbolFontXSBold;
                    Height = 18;
                    break;

                case Size2.Nano:
                    Font = AppSettings.PrimaryFontXXS;
                    Height = 16;
                    break;

                case Size2.Pico:
                    Font = AppSettings.SymbolFontXXSBold;
                    Height = 16;
                    break;

                case Size2.Femto:
                    Font = AppSettings.PrimaryFontMicro;
                    Height = 14;
                    break;

                case Size2.Atto:
                    Font = AppSettings.SymbolFontMicroBold;
                    Height = 14;
                    break;

                // Any other value falls back to the same font and height as ExtraSmall.
                default:
                    Font = AppSettings.SymbolFontSBold;
                    Height = 20;
                    break;
            }

            TextLabel = new Label { AutoSize = true, AutoEllipsis = true, BackColor = Color.Transparent, Text = text };
            Controls.Add(TextLabel);
        }
    }
}
