/*
 * Hosts a single LinkLabel in a fixed 16-pixel-high panel and re-raises the label's clicks as the
 * panel's own.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace till.runtime
{
    // Lightweight Link Label

    internal class LinkLabelPanel : UserControl
    {
        readonly LinkLabel linkLabel;

        internal LinkLabelPanel(int x, int y, string text, int width = 50)
        {
            Font = new Font("Consolas", 9, FontStyle.Regular);
            Location = new Point(x, y);
            Width = width;
            Height = 16;

            linkLabel = new LinkLabel
            {
                Text = text,
                LinkBehavior = LinkBehavior.NeverUnderline,
                LinkColor = AppSettings.DarkSlate,
                ActiveLinkColor = Color.BlueViolet
            };

            // Clicks land on the child label, not on the panel, so forwarding them through OnClick
            // is what makes handlers on this panel's Click event fire.
            linkLabel.Click += (object s, EventArgs e) => OnClick(e);
            Controls.Add(linkLabel);
        }
    }
}
