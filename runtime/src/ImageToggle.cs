/*
 * Shows one of two images, named imageName and imageName + "off", sized from the on image. Unlike
 * ImageSwitch, a click only raises clickHandler, and the state changes only when code calls TurnOn
 * or TurnOff.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace till.runtime
{
    public class ImageToggle : UserControl
    {
        private readonly Image onImage, offImage;
        public bool IsOn { get { return currentState; } }
        public bool IsOff { get { return !currentState; } }
        /// <summary>
        /// The initial true is always overwritten in the constructor, which calls TurnOn or TurnOff
        /// according to isOn, and isOn defaults to off.
        /// </summary>
        internal bool currentState = true;

        public ImageToggle(int x, int y, string imageName, EventHandler clickHandler, bool isOn = false)
        {
            onImage = ValueFormatter.LoadImage(imageName);
            offImage = ValueFormatter.LoadImage(imageName + "off");
            int width = onImage.Width, height = onImage.Height;

            Location = new Point(x, y);
            ClientSize = new Size(width, height);
            BackColor = Color.Transparent;
            Cursor = Cursors.Hand;
            Click += clickHandler;

            if (isOn)
                TurnOn();
            else
                TurnOff();
        }

        public void TurnOn()
        {
            currentState = true;
            BackgroundImage = onImage;
        }

        public void TurnOff()
        {
            currentState = false;
            BackgroundImage = offImage;
        }

        public void EnableButton()
        {
            Cursor = Cursors.Hand;
            Enabled = true;
        }

        /// <summary>
        /// Disabling restores the default arrow cursor.
        /// </summary>
        public void DisableButton()
        {
            Cursor = Cursors.Default;
            Enabled = false;
        }
    }
}
