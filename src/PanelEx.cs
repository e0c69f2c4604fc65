/*
 * A Panel that draws a one-pixel border in BorderColor, chosen through DockStyle values in
 * BorderType. Top, Left, Right or Bottom gives one side, Fill gives all four, and None gives no
 * border. Both property setters call Invalidate, so a change shows on the next paint. The
 * double-buffered, resize-redraw styles set in each constructor make the border repaint over the
 * whole control on every resize, without flicker.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace dorredex
{
    public class PanelEx : Panel
    {
        private IContainer components;
        /// <summary>
        /// Starts as None, so a new panel draws no border until BorderType is set.
        /// </summary>
        private DockStyle _borderType = DockStyle.None;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        private Color _borderColor = Color.FromArgb(165, 172, 181);

        public PanelEx()
        {
            this.SetStyle(ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            InitializeComponent();
        }

        public PanelEx(IContainer container)
        {
            //支持双缓冲，更流畅，不闪烁
            this.SetStyle(ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);

            // Adding the panel to the designer container means it is disposed together with that
            // container.
            container.Add(this);
            InitializeComponent();
        }

        [Browsable(true)]
        [Description("显示边框")]
        public DockStyle BorderType
        {
            set
            {
                this._borderType = value;
                this.Invalidate();
            }
            get
            {
                return this._borderType;
            }
        }

        [Description("边框颜色")]
        [Browsable(true)]
        public Color BorderColor
        {
            set
            {
                this._borderColor = value;
                this.Invalidate();
            }
            get
            {
                return this._borderColor;
            }
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
             base.OnPaint(pe);
             // A new one-pixel pen is created on every paint and disposed once drawing ends.
             Pen p = new Pen(this._borderColor, 1F);
             switch (this._borderType)
            {
                case DockStyle.Top://上边框

                    // The last visible pixel is at Width - 1. For a panel 100 pixels wide, the
                    // line runs from x = 0 to x = 99; using Width would draw outside the client
                    // area.
                    pe.Graphics.DrawLine(p, 0, 0, Width - 1, 0);
                    break;
                case DockStyle.Left://左边框

                    pe.Graphics.DrawLine(p, 0, 0, 0, Height - 1);
                    break;
                case DockStyle.Right://右边框
                    pe.Graphics.DrawLine(p, Width - 1, 0, Width - 1, Height - 1);
                    break;
                case DockStyle.Bottom://下边框

                    pe.Graphics.DrawLine(p, 0, Height - 1, Width - 1, Height - 1);
                    break;
                case DockStyle.Fill://全部边框
                    // DrawRectangle with size Width - 1 by Height - 1 places all four edges on the
                    // outermost visible pixels.
                    pe.Graphics.DrawRectangle(p, 0, 0, Width - 1, Height - 1);
                    
                    break;
                // None and any other value draw nothing beyond the base panel.
                default:
                    
                    break;
            }
             p.Dispose();


        }
    }
}
