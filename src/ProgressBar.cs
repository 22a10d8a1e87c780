/*
 * Draws a flat, flicker-free bar by hand. Each paint clears the control to BackColor and then
 * fills a rectangle from the left edge. The rectangle's width is the part of Width that Value
 * covers between Minimum and Maximum. Setting Value or Maximum repaints at once, and a resize
 * repaints through ResizeRedraw.
 */
using System.Drawing;
using System.Windows.Forms;

namespace SelveFen
{
    /// <summary>
    /// A flat progress bar: BackColor with the share Value of the range from Minimum to
    /// Maximum filled in ProgressBarColor.
    /// </summary>
    public class ProgressBar : Control
    {
        private int _Value;
        private int _Maximum = 100;

        public ProgressBar()
        {
            // UserPaint with AllPaintingInWmPaint sends all drawing through OnPaint. ResizeRedraw
            // repaints the whole control after a resize, so the filled width keeps up with Width.
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
        }

        public int Minimum { get; set; }

        public Color ProgressBarColor { get; set; } = Color.RoyalBlue;

        public int Maximum
        {
            get
            {
                return _Maximum;
            }

            set
            {
                _Maximum = value;
                Invalidate();
            }
        }

        public int Value
        {
            get
            {
                return _Value;
            }

            set
            {
                _Value = value;
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(BackColor);
            // When Maximum is not above Minimum, only the background is drawn, and this also keeps
            // the division below from dividing by zero.
            if (Maximum > Minimum)
            {
                // The product is computed in long, so Width times a large span cannot overflow
                // int. For example, Width 200 with Minimum 0, Maximum 3 and Value 2 gives 400 / 3,
                // which is 133 pixels.
                int FilledWidth = (int)((long)Width * (Value - Minimum) / (Maximum - Minimum));
                using (var Brush = new SolidBrush(ProgressBarColor))
                {
                    e.Graphics.FillRectangle(Brush, 0, 0, FilledWidth, Height);
                }
            }
        }
    }
}
