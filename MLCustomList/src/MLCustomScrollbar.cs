/*
 * A self-painted scrollbar whose whole geometry comes from the arrow bitmaps and from Value,
 * Maximum and LargeChange. ArrowLength, TrackLength, ThumbLength and ThumbPosition are recomputed
 * on every use, so painting and hit testing always agree with the current size and state. The
 * mouse handlers turn a press into an arrow step, a page step or a thumb drag. They keep the held
 * part in _pressed, which also picks the "on" bitmaps, until the button is released. Every change
 * of position goes through the Value setter, which clamps it and raises ValueChanged.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace MLCustomList
{
    /// <summary>
    /// Scrollbar drawn with the ScrollBarImages bitmaps: vertical in MLCustomList, horizontal in
    /// MLExplorer. Value runs from 0 to Maximum - LargeChange + 1.
    /// </summary>
    public class MLCustomScrollbar : Control
    {
        /// <summary>
        /// Which part the left button holds; this picks the "on" bitmaps and decides whether mouse
        /// moves drag.
        /// </summary>
        private const int PressedNone = 0;
        private const int PressedFirstArrow = 1;
        private const int PressedSecondArrow = 2;
        private const int PressedThumb = 3;

        private readonly bool _vertical;
        private int _value = 0;
        private int _maximum = 100;
        private int _largeChange = 10;
        private int _smallChange = 1;
        private int _pressed = PressedNone;
        private bool _thumbHover = false;
        /// <summary>
        /// Distance from the thumb's start to the grab point, so the grabbed spot stays under the
        /// pointer while dragging.
        /// </summary>
        private int _dragOffset = 0;

        public event EventHandler ValueChanged;

        public MLCustomScrollbar(bool vertical)
        {
            _vertical = vertical;
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint |
                ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.Selectable, false);
            // As thick as its arrows.
            this.Size = _vertical ? new Size(FirstArrow.Width, 100) : new Size(100, FirstArrow.Height);
        }

        #region Properties

        public int Value
        {
            get { return _value; }
            set
            {
                // Clamped to 0..MaxValue: with Maximum 99 and LargeChange 10, setting 500 gives 90
                // and setting -5 gives 0.
                int newValue = Math.Max(0, Math.Min(value, MaxValue));
                // Raised only on a real change: MLCustomList sets Value on every paint.
                if (newValue != _value)
                {
                    _value = newValue;
                    this.Invalidate();
                    if (ValueChanged != null)
                        ValueChanged(this, EventArgs.Empty);
                }
            }
        }

        public int Maximum
        {
            get { return _maximum; }
            // Reassigning Value clamps it against the new range; ValueChanged fires only if the
            // clamp moves it.
            set { if (_maximum != value) { _maximum = value; Value = _value; this.Invalidate(); } }
        }

        public int LargeChange
        {
            get { return _largeChange; }
            // As with Maximum, a new page size can shrink MaxValue and pull Value down.
            set { if (_largeChange != value) { _largeChange = value; Value = _value; this.Invalidate(); } }
        }

        public int SmallChange
        {
            get { return _smallChange; }
            set { _smallChange = value; }
        }

        #endregion

        private int MaxValue
        {
            // Never negative: when LargeChange exceeds Maximum + 1 there is nothing to scroll and
            // Value stays 0.
            get { return Math.Max(0, _maximum - _largeChange + 1); }
        }

        private Bitmap FirstArrow
        {
            get
            {
                if (_vertical)
                    return _pressed == PressedFirstArrow ? ScrollBarImages.scrollbar_vert_arrows_up_on : ScrollBarImages.scrollbar_vert_arrows_up_off;
                return _pressed == PressedFirstArrow ? ScrollBarImages.scrollbar_hori_arrows_left_on : ScrollBarImages.scrollbar_hori_arrows_left_off;
            }
        }

        private Bitmap SecondArrow
        {
            get
            {
                if (_vertical)
                    return _pressed == PressedSecondArrow ? ScrollBarImages.scrollbar_vert_arrows_down_on : ScrollBarImages.scrollbar_vert_arrows_down_off;
                return _pressed == PressedSecondArrow ? ScrollBarImages.scrollbar_hori_arrows_right_on : ScrollBarImages.scrollbar_hori_arrows_right_off;
            }
        }

        // Lengths along the bar's axis.
        private int Length { get { return _vertical ? this.Height : this.Width; } }
        private int ArrowLength { get { return _vertical ? FirstArrow.Height : FirstArrow.Width; } }
        /// <summary>
        /// Zero when the control is shorter than its two arrows.
        /// </summary>
        private int TrackLength { get { return Math.Max(0, Length - 2 * ArrowLength); } }

        private int ThumbLength
        {
            get
            {
                // With nothing to scroll, the thumb fills the track.
                if (MaxValue == 0)
                    return TrackLength;
                // The thumb shows LargeChange against the whole range, and is never shorter than
                // its ends and grip.
                Bitmap grip = _vertical ? ScrollBarImages.scrollbar_vert_bar_grip : ScrollBarImages.scrollbar_hori_bar_grip;
                Bitmap end = _vertical ? ScrollBarImages.scrollbar_vert_bar_top : ScrollBarImages.scrollbar_hori_bar_left;
                int minimum = _vertical ? grip.Height + 2 * end.Height : grip.Width + 2 * end.Width;
                // The product is widened to long before dividing. Example: track 120, LargeChange
                // 10, Maximum 99 gives 120 * 10 / 100 = 12. That is then raised to the
                // grip-plus-ends minimum and capped at the track.
                int length = (int)((long)TrackLength * _largeChange / Math.Max(1, _maximum + 1));
                return Math.Min(TrackLength, Math.Max(minimum, length));
            }
        }

        private int ThumbPosition
        {
            get
            {
                if (MaxValue == 0)
                    return ArrowLength;
                // Maps Value linearly onto the free track. Value 0 puts the thumb right after the
                // first arrow, and MaxValue puts its end against the second. Example: free track
                // 108, Value 45, MaxValue 90 gives ArrowLength + 54.
                return ArrowLength + (int)((long)(TrackLength - ThumbLength) * _value / MaxValue);
            }
        }

        /// <summary>
        /// A rectangle across the whole bar, from pos along its axis.
        /// </summary>
        private Rectangle Along(int pos, int length)
        {
            return _vertical ? new Rectangle(0, pos, this.Width, length) : new Rectangle(pos, 0, length, this.Height);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            // Nearest-neighbour sampling with a half-pixel offset stretches the small bitmaps
            // without blending their pixels.
            g.InterpolationMode = InterpolationMode.NearestNeighbor;
            g.PixelOffsetMode = PixelOffsetMode.Half;
            // The thumb uses its highlighted bitmaps while hovered or while being dragged.
            bool thumbOn = _thumbHover || _pressed == PressedThumb;

            g.DrawImage(_vertical ? ScrollBarImages.scrollbar_vert_background : ScrollBarImages.scrollbar_hori_background,
                Along(ArrowLength, TrackLength));
            g.DrawImage(FirstArrow, Along(0, ArrowLength));
            g.DrawImage(SecondArrow, Along(Length - ArrowLength, ArrowLength));

            Bitmap bar, startEnd, endEnd, grip;
            if (_vertical)
            {
                bar = thumbOn ? ScrollBarImages.scrollbar_vert_bar_on : ScrollBarImages.scrollbar_vert_bar;
                startEnd = thumbOn ? ScrollBarImages.scrollbar_vert_bar_top_on : ScrollBarImages.scrollbar_vert_bar_top;
                endEnd = thumbOn ? ScrollBarImages.scrollbar_vert_bar_bottom_on : ScrollBarImages.scrollbar_vert_bar_bottom;
                grip = thumbOn ? ScrollBarImages.scrollbar_vert_bar_grip_on : ScrollBarImages.scrollbar_vert_bar_grip;
            }
            else
            {
                bar = thumbOn ? ScrollBarImages.scrollbar_hori_bar_on : ScrollBarImages.scrollbar_hori_bar;
                startEnd = thumbOn ? ScrollBarImages.scrollbar_hori_bar_left_on : ScrollBarImages.scrollbar_hori_bar_left;
                endEnd = thumbOn ? ScrollBarImages.scrollbar_hori_bar_right_on : ScrollBarImages.scrollbar_hori_bar_right;
                grip = thumbOn ? ScrollBarImages.scrollbar_hori_bar_grip_on : ScrollBarImages.scrollbar_hori_bar_grip;
            }
            int pos = ThumbPosition;
            int length = ThumbLength;
            int endLength = _vertical ? startEnd.Height : startEnd.Width;
            int gripLength = _vertical ? grip.Height : grip.Width;
            // The body is stretched to the full thumb length first. The end caps are then drawn at
            // their own size over both ends, and the grip is centred, so only the body is
            // stretched along the axis.
            g.DrawImage(bar, Along(pos, length));
            g.DrawImage(startEnd, Along(pos, endLength));
            g.DrawImage(endEnd, Along(pos + length - endLength, endLength));
            g.DrawImage(grip, Along(pos + (length - gripLength) / 2, gripLength));
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button != MouseButtons.Left)
                return;
            // Hit testing looks only at the coordinate along the bar's axis.
            int p = _vertical ? e.Y : e.X;
            // Arrows step SmallChange, the track beside the thumb LargeChange, the thumb drags.
            if (p < ArrowLength)
            {
                _pressed = PressedFirstArrow;
                Value -= _smallChange;
            }
            else if (p >= Length - ArrowLength)
            {
                _pressed = PressedSecondArrow;
                Value += _smallChange;
            }
            else if (p < ThumbPosition)
                Value -= _largeChange;
            else if (p >= ThumbPosition + ThumbLength)
                Value += _largeChange;
            else
            {
                _pressed = PressedThumb;
                // The current thumb start is taken before any move, so the offset lies within the
                // thumb.
                _dragOffset = p - ThumbPosition;
            }
            // Repaints even when Value did not change, such as an arrow pressed at either end, so
            // the pressed bitmap shows.
            this.Invalidate();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            int p = _vertical ? e.Y : e.X;
            if (_pressed == PressedThumb)
            {
                // The room the thumb can travel; zero when the thumb fills the track, and then
                // dragging does nothing.
                int free = TrackLength - ThumbLength;
                if (free > 0)
                    Value = (int)Math.Round((double)(p - _dragOffset - ArrowLength) * MaxValue / free);
                return;
            }
            // Hover is only tracked while nothing is dragged, and a repaint happens only when it
            // flips.
            bool hover = p >= ThumbPosition && p < ThumbPosition + ThumbLength;
            if (hover != _thumbHover)
            {
                _thumbHover = hover;
                this.Invalidate();
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // Any button release ends both the arrow highlight and a thumb drag.
            _pressed = PressedNone;
            this.Invalidate();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            // Leaving clears hover only; a drag keeps _pressed until the button comes up.
            _thumbHover = false;
            this.Invalidate();
        }
    }
}
