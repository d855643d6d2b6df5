/*
 * Extends BlinkingButton with a second blink colour. useFirstBrush selects BlinkBrush or
 * secondBrush as CurrentBrush, and both StartBlink and StopBlink set the choice back to the first.
 */
using System.Windows.Forms;
using System.Drawing;

namespace till.runtime
{
    public class TwoToneBlinkingButton : BlinkingButton
    {
        bool useFirstBrush = true;
        readonly Brush secondBrush;

        public TwoToneBlinkingButton(
            int x, int y,
            Color color, Color blinkColor,
            Color secondColor, bool flag = false) : base(x, y, color, blinkColor, flag)
        {
            secondBrush = new SolidBrush(secondColor);
        }

        void ApplyBrush() => CurrentBrush = useFirstBrush ? BlinkBrush : secondBrush;

        /// <summary>
        /// Neither this nor ToggleBrush repaints; the new brush appears at the next paint, such as
        /// the blink timer's next tick.
        /// </summary>
        public void UseSecondBrush()
        {
            useFirstBrush = false;
            ApplyBrush();
        }

        public void ToggleBrush()
        {
            useFirstBrush = !useFirstBrush;
            ApplyBrush();
        }

        public override void StartBlink()
        {
            useFirstBrush = true;
            ApplyBrush();

            base.StartBlink();
        }

        public override void StopBlink()
        {
            useFirstBrush = true;
            // Only the flag is reset here; the base call leaves CurrentBrush as the hover brush.
            base.StopBlink();
        }
    }
}
