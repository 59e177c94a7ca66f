/*
 * A borderless Label that swaps between two images as the mouse enters and leaves, and shows a
 * hand cursor while the mouse is over it.
 */
using System;
using System.Windows.Forms;
using System.Drawing;


namespace Velnonex.Ordering {
    /// <summary>
    /// リンク風のラベルでHover出来る
    /// </summary>
    public class HoveringLabel : Label
    {
        private Image _normal;
        private Image _hovering;

        public HoveringLabel(Image normal, Image hovering) {
            BorderStyle = BorderStyle.None;
            // The label takes the size of the normal image, and SetImages never resizes it
            // afterwards.
            Size = normal.Size;
            Image = normal;
            _normal = normal;
            _hovering = hovering;
        }

        public void SetImages(Image normal, Image hovering) {
            // The normal image is shown at once, even while the pointer is inside the label. The
            // new hover image first appears at the next MouseEnter.
            Image = normal;
            _normal = normal;
            _hovering = hovering;
        }

        protected override void OnMouseEnter(EventArgs e) {
            base.OnMouseEnter(e);
            Image = _hovering;
            Cursor = Cursors.Hand;
        }
        protected override void OnMouseLeave(EventArgs e) {
            base.OnMouseLeave(e);
            Image = _normal;
            Cursor = Cursors.Default;
        }
    }
}
