/*
 * Extends StateButton with a blinking mode. A 400 ms timer flips BlinkVisible and repaints, so the
 * inner fill in BlinkBrush appears and disappears. Every state change through SetState stops that
 * timer.
 */
using System.Windows.Forms;
using System.Drawing;

namespace till.runtime
{
    public class BlinkingButton : StateButton
    {
        protected Brush BlinkBrush;
        private readonly Timer blinkTimer = new Timer() { Interval = 400 };

        public BlinkingButton(
            int x,
            int y,
            Color color,
            Color blinkColor,
            bool flag = false
        ) : base(x, y, color, flag)
        {
            BlinkBrush = new SolidBrush(blinkColor);

            blinkTimer.Tick += (object s, System.EventArgs e) =>
            {
                BlinkVisible = !BlinkVisible;
                Invalidate();
            };
        }

        /// <summary>
        /// Stopping here means Hover, Normalize and Press all end a blink; the base call then sets
        /// BlinkVisible back to true so the fill is not left hidden.
        /// </summary>
        protected override void SetState(Alignment state)
        {
            blinkTimer.Stop();
            base.SetState(state);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) { blinkTimer.Dispose(); BlinkBrush.Dispose(); }
            base.Dispose(disposing);
        }

        public virtual void StartBlink()
        {
            SetState(Alignment.Center);

            CurrentBrush = BlinkBrush;
            Invalidate();
            // Started only after SetState, because SetState stops the timer.
            blinkTimer.Start();
        }

        public virtual void StopBlink()
        {
            blinkTimer.Stop();
            Hover();
        }

        public override void Normalize()
        {
            blinkTimer.Stop();
            base.Normalize();
        }
    }
}
