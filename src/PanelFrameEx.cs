/*
 * Panel that can draw a two-line frame: an outer rectangle in BorderColor and an inner one a pixel
 * further in, in BorderColorAss. The three property setters only store their value and do not
 * invalidate the panel, so a change shows at the next repaint. The frame is drawn only while
 * ShowBorder is true.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace dorredex
{
    /// <summary>
    /// Panel that, when ShowBorder is set, draws a frame in BorderColor with an inner line in
    /// BorderColorAss.
    /// </summary>
    public class PanelFrameEx : Panel
    {
        private bool _showBorder = false;
        private Color _borderColor = Color.FromArgb(165, 172, 181);
        private Color _borderColorAss = Color.FromArgb(225, 229, 233);

        public PanelFrameEx(IContainer container)
        {
            // ResizeRedraw repaints the whole panel on every resize, so the frame follows the new
            // edges instead of leaving old lines behind. Double buffering keeps the two rectangles
            // from flickering.
            this.SetStyle(ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            // There is no parameterless constructor, and a null container throws here.
            container.Add(this);
        }

        [Browsable(true)]
        [Description("显示边框")]
        public bool ShowBorder
        {
            set
            {
                this._showBorder = value;
            }
            get
            {
                return this._showBorder;
            }
        }

        [Browsable(true)]
        [Description("边框颜色")]
        public Color BorderColor
        {
            set
            {
                this._borderColor = value;
            }
            get
            {
                return this._borderColor;
            }
        }

        [Browsable(true)]
        [Description("边框内线颜色")]
        public Color BorderColorAss
        {
            set
            {
                this._borderColorAss = value;
            }
            get
            {
                return this._borderColorAss;
            }
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            // The base call runs first, so Paint handlers still fire and the frame is drawn on top
            // of whatever they paint.
            base.OnPaint(pe);
            if (this._showBorder)
            {
                using (Pen p = new Pen(this._borderColor, 1F))
                {
                    // A 1 px pen covers width + 1 pixels, hence the -1. At a width of 292 the
                    // outer line spans pixels 0 to 291.
                    pe.Graphics.DrawRectangle(p, 0, 0, Width - 1, Height - 1);
                }
                using (Pen p = new Pen(this._borderColorAss, 1F))
                {
                    // The inner line is inset one pixel on each side. At a width of 292 it spans
                    // pixels 1 to 290, just inside the outer line.
                    pe.Graphics.DrawRectangle(p, 1, 1, Width - 3, Height - 3);
                }
            }
        }
    }
}
