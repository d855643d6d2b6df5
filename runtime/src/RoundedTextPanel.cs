/*
 * A transparent control that paints its own rounded, bordered background and hosts a borderless
 * RichTextBox, Editor, inset by padding. Content reads and writes Editor.Text and is virtual, so
 * subclasses can change what an assignment does. The painted fill uses the BackgroundColor field,
 * while the editor's colour is set separately, at construction and by SetBackgroundColor.
 */
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

namespace till.runtime
{
    public class RoundedTextPanel : UserControl
    {
        public virtual string Content
        {
            get { return Editor.Text; }
            set { Editor.Text = value; }
        }
        private readonly Color borderColor = AppSettings.SlateBlue;
        private readonly int horizontalPadding = 10;
        private readonly int verticalPadding = 6;
        public RichTextBox Editor;
        public Color BackgroundColor;

        public RoundedTextPanel(int x, int y, int width, int height, Color backgroundColor)
        {
            BackgroundColor = backgroundColor;
            Location = new Point(x, y);
            Size = new Size(width, height);
            BackColor = Color.Transparent;
            Font = AppSettings.SymbolFont;

            // The editor is inset by the padding on every side, so a 300 by 100 panel gets a 280
            // by 88 editor at (10, 6); MinimumSize keeps it from shrinking below that.
            var editorSize = new Size(width - 2 * horizontalPadding, height - 2 * verticalPadding);
            Editor = new RichTextBox();
            Editor.Location = new Point(horizontalPadding, verticalPadding);
            Editor.Size = editorSize;
            Editor.MinimumSize = editorSize;
            Editor.BackColor = backgroundColor;
            Editor.ForeColor = Color.Navy;
            Editor.BorderStyle = BorderStyle.None;
            Editor.AcceptsTab = true;
            Editor.WordWrap = false;
            Editor.Font = AppSettings.SymbolFont;
            Controls.Add(Editor);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Width - 1 and Height - 1 keep the right and bottom border lines inside the control's
            // area; the corners use radius 8.
            DrawRoundedRectangle(0, 0, Width - 1, Height - 1, 8);
        }

        /// <summary>
        /// Fills the inside from a centre rectangle, four edge strips and four quarter-circle pies,
        /// and outlines it with four arcs and four straight lines. Angles are in degrees clockwise
        /// from the positive x axis, so 180 is the top-left corner, 270 top-right, 0 bottom-right
        /// and 90 bottom-left. The using declarations dispose the graphics, pen and brush when the
        /// method returns.
        /// </summary>
        void DrawRoundedRectangle(int x, int y, int width, int height, int radius)
        {
            using var graphics = CreateGraphics();
            using var pen = new Pen(borderColor);
            using Brush brush = new SolidBrush(BackgroundColor);
            int diameter = 2 * radius;
            graphics.FillRectangle(brush, x + radius, y + radius, width - diameter, height - diameter);
            graphics.FillPie(brush, x, y, diameter, diameter, 180, 90);
            graphics.DrawArc(pen, x, y, diameter, diameter, 180, 90);
            graphics.FillRectangle(brush, x + radius, y, width - diameter, radius);
            graphics.DrawLine(pen, x + radius, y, x + width - radius, y);
            graphics.FillPie(brush, x + width - diameter, y, diameter, diameter, 270, 90);
            graphics.DrawArc(pen, x + width - diameter, y, diameter, diameter, 270, 90);
            graphics.FillRectangle(brush, x + width - radius, y + radius, radius, height - diameter);
            graphics.DrawLine(pen, x + width, y + radius, x + width, y + height - radius);
            graphics.FillPie(brush, x + width - diameter, y + height - diameter, diameter, diameter, 0, 90);
            graphics.DrawArc(pen, x + width - diameter, y + height - diameter, diameter, diameter, 0, 90);
            graphics.FillRectangle(brush, x + radius, y + height - radius, width - diameter, radius);
            graphics.DrawLine(pen, x + radius, y + height, x + width - radius, y + height);
            graphics.FillPie(brush, x, y + height - diameter, diameter, diameter, 90, 90);
            graphics.DrawArc(pen, x, y + height - diameter, diameter, diameter, 90, 90);
            graphics.FillRectangle(brush, x, y + radius, radius, height - diameter);
            graphics.DrawLine(pen, x, y + radius, x, y + height - radius);
        }

        /// <summary>
        /// Changes only the editor; the painted fill still uses BackgroundColor.
        /// </summary>
        public void SetBackgroundColor(Color color)
        {
            Editor.BackColor = color;
        }

        public void ClearText()
        {
            Editor.Text = "";
            // Moving the caret to the start and scrolling to it returns the view to the top.
            Editor.Select(0, 0);
            Editor.ScrollToCaret();
        }

        internal void SetText(string text)
        {
            Editor.Text = text;
        }

        public void SetForegroundColor(Color color)
        {
            ForeColor = color;
            Editor.ForeColor = color;
        }

        public void EnableWordWrap()
        {
            Editor.WordWrap = true;
        }

        public void ClearSelection()
        {
            Editor.DeselectAll();
        }
    }
}
