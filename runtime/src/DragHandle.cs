/*
 * Moves an owner form when this borderless, transparent control is dragged, and tints a separate
 * label while the pointer hovers or presses on it. Mouse-down records the grab point, each
 * mouse-move during a drag shifts the form by the pointer's distance from that point, and mouse-up
 * ends the drag.
 */
using System.Drawing;
using System.Windows.Forms;

namespace till.runtime;

public class DragHandle : UserControl {

  private static readonly Color NormalColor = Color.Transparent;
  private static readonly Color HoverColor = Color.FromArgb(64, 232, 232, 252);
  private bool isDragging;
  public bool Moved;
  private Point dragStart;
  private Point offset;

  public DragHandle(Form owner, Control label, int left, int width, int height) {

    SetStyle(ControlStyles.SupportsTransparentBackColor, true);
    Location = new Point(left, 2);
    ClientSize = new Size(width, height);
    BackColor = NormalColor;
    BorderStyle = BorderStyle.None;

    Cursor = Cursors.SizeAll;

    MouseEnter += (s, e) => label.BackColor = HoverColor;
    MouseLeave += (s, e) => label.BackColor = NormalColor;

    MouseDown += (s, e) => {
      dragStart = e.Location;
      label.BackColor = HoverColor;
      isDragging = true;
    };

    MouseUp += (s, e) => {
      isDragging = false;
      Moved = true;
      label.BackColor = NormalColor;
    };

    MouseMove += (s, e) => {
      if (!isDragging) return;
      label.BackColor = NormalColor;
      // For example, grabbing at (5,5) and moving the pointer to (12,3) shifts the form by (7,-2).
      offset.X = e.X - dragStart.X;
      offset.Y = e.Y - dragStart.Y;
      var p = owner.Location;
      p.Offset(offset);
      owner.Location = p;
    };
  }
}
