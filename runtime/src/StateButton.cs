/*
 * A button-like control with three looks, stored as Alignment values: None for normal, Left for
 * hover and Right for pressed. OnPaint draws OffImage in the None state and NormalImage otherwise.
 * It then fills a rectangle inset by 2 pixels with CurrentBrush, unless BlinkVisible is false.
 * Each Apply method calls SetState, swaps the brush and then invalidates, so subclasses hook
 * SetState to react to any change.
 */
using System.Windows.Forms;
using System.Drawing;

namespace till.runtime
{
    public class StateButton : UserControl
    {
        protected Alignment State = Alignment.None;
        protected bool BlinkVisible = true;
        /// <summary>
        /// Alpha 32 makes the default fill a faint, translucent light gray over the image.
        /// </summary>
        protected static Brush DefaultBrush = new SolidBrush(Color.FromArgb(32, 240, 240, 240));
        protected Brush CurrentBrush = DefaultBrush;
        /// <summary>
        /// Static, so shared by all instances; each constructor reloads and overwrites them.
        /// </summary>
        protected static Image NormalImage, OffImage;
        protected Graphics Canvas;
        protected int InnerWidth, InnerHeight;
        protected Brush HoverBrush;
        bool IsDefault { get { return State == Alignment.None; } }

        public StateButton(int x, int y, Color color, bool flag = false)
        {
            HoverBrush = new SolidBrush(color);

            NormalImage = ValueFormatter.LoadImage("_256050");

            OffImage = ValueFormatter.LoadImage("_256050off");
            int width = NormalImage.Width, height = NormalImage.Height;

            // Leaves a 2-pixel margin on each side, so a 50 by 50 image gives a 46 by 46 fill at
            // (2, 2).
            InnerWidth = width - 4;
            InnerHeight = height - 4;

            BackColor = Color.Transparent;
            Location = new Point(x, y);
            ClientSize = new Size(width, height);
            Canvas = CreateGraphics();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Canvas.Dispose();
            base.Dispose(disposing);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.DrawImage(IsDefault ? OffImage : NormalImage, 0, 0);

            if (!BlinkVisible) return;
            e.Graphics.FillRectangle(CurrentBrush, 2, 2, InnerWidth, InnerHeight);
        }

        protected virtual void SetState(Alignment state)
        {
            this.State = state;
            // Reset so that a new state is never drawn with the fill hidden.
            BlinkVisible = true;
        }

        protected void ApplyNormal()
        {
            SetState(Alignment.None);
            CurrentBrush = DefaultBrush;
            Invalidate();
        }

        protected void ApplyHover()
        {
            SetState(Alignment.Left);
            CurrentBrush = HoverBrush;
            Invalidate();
        }

        protected void ApplyPressed()
        {
            SetState(Alignment.Right);
            CurrentBrush = AppSettings.CrimsonBrush;
            Invalidate();
        }

        public virtual void Hover() => ApplyHover();

        public virtual void Normalize() => ApplyNormal();

        public virtual void Press() => ApplyPressed();
    }
}
