/*
 * A two-image switch: each click flips IsOn and shows the image named imageName or imageName +
 * "off" to match, and the caller's handler runs after the flip.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace till.runtime
{
    public class ImageSwitch : UserControl
    {
        public bool IsOn;
        /// <summary>
        /// The off image is loaded from the same name with "off" appended; the control takes its
        /// size from the on image.
        /// </summary>
        readonly Image onImage, offImage; // on and off

        public ImageSwitch(int x, int y, string imageName, EventHandler clickHandler, bool isOn = false)
        {
            this.IsOn = isOn;
            onImage = ValueFormatter.LoadImage(imageName);
            offImage = ValueFormatter.LoadImage(imageName + "off");
            Location = new Point(x, y);
            Size = onImage.Size;
            BackColor = Color.Transparent;
            Cursor = Cursors.Hand;
            // Subscribed before clickHandler, and event handlers run in subscription order, so
            // clickHandler already sees the new IsOn.
            Click += (object s, EventArgs e) => SetState(!this.IsOn);
            Click += clickHandler;

            UpdateImage();
        }

        public void UpdateImage()
        {
            BackgroundImage = IsOn ? onImage : offImage;
        }

        public void SetState(bool isOn)
        {
            this.IsOn = isOn;
            UpdateImage();
        }

        public void EnableButton()
        {
            Cursor = Cursors.Hand;
            Enabled = true;
        }

        public void DisableButton()
        {
            Cursor = Cursors.No;
            Enabled = false;
        }
    }
}
