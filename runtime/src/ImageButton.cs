/*
 * A clickable control whose size and background come from the image that ValueFormatter.LoadImage
 * returns for a name.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace till.runtime
{
    public class ImageButton : UserControl
    {
        public ImageButton(int x, int y, string imageName, EventHandler clickHandler)
        {
            Location = new Point(x, y);
            Cursor = Cursors.Hand;

            // The loaded image must be a Bitmap; otherwise the cast gives null and reading its
            // Size on the next line throws.
            var image = ValueFormatter.LoadImage(imageName) as Bitmap;
            Size = image.Size;
            BackgroundImage = (Image)image;
            Click += clickHandler;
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
