/*
 * UI tests for MLExplorer, its MLCustomList columns and MLCustomScrollbar on a real display. Each
 * test gets a fresh 500×300 form at the screen origin. It holds an explorer started with 30 rows
 * and a text box that can take focus away. Input comes from xdotool moving and clicking the real
 * pointer, and results are read back as screen pixels. Every state has its own pure color, so one
 * pixel names one state. Pump runs the message loop for a fixed time after each action, so
 * painting and events finish before the asserts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using MLCustomList;
using Xunit;

namespace Program.Tests
{
    public class MLCustomListTests : IDisposable
    {
        /// <summary>
        /// All eight colors differ, so a single sampled pixel identifies which fill or icon was
        /// drawn.
        /// </summary>
        static readonly Color First = Color.FromArgb(255, 255, 0), Back = Color.FromArgb(255, 255, 255), Selected = Color.FromArgb(0, 0, 255),
            Defocus = Color.FromArgb(128, 128, 128), IconDefault = Color.FromArgb(255, 0, 0), IconOver = Color.FromArgb(0, 255, 0),
            IconDown = Color.FromArgb(0, 255, 255), IconSub = Color.FromArgb(255, 0, 255);

        readonly Form form = new Form { StartPosition = FormStartPosition.Manual, Location = new Point(0, 0), ClientSize = new Size(500, 300) };
        readonly TextBox elsewhere = new TextBox { Location = new Point(0, 270) };
        readonly MLExplorer explorer;
        int iconClicks, itemClicks;
        /// <summary>
        /// Tests replace this to make an item click do more, such as appending a column.
        /// </summary>
        Action onItemClick = () => { };

        public MLCustomListTests()
        {
            explorer = new MLExplorer
            {
                Bounds = new Rectangle(0, 0, 500, 260), BackColor = Back, FirstLineColor = First, SelectedColor = Selected,
                SelectedDefocusColor = Defocus, ItemHeight = 20, IconBorderSize = 2,
                IconDefault = Icon(IconDefault), IconMouseOver = Icon(IconOver), IconMouseDown = Icon(IconDown), IconSubRegions = Icon(IconSub),
            };
            form.Controls.Add(explorer);
            form.Controls.Add(elsewhere);
            // The handlers count clicks; the item handler then runs onItemClick.
            explorer.StartList(Rows(30), (s, e) => iconClicks++, (s, e) => { itemClicks++; onItemClick(); });
            form.Show();
            form.Activate();
            Pump();
        }

        public void Dispose() => form.Dispose();

        static Image Icon(Color color)
        {
            var image = new Bitmap(16, 16);
            using (var g = Graphics.FromImage(image)) g.Clear(color);
            return image;
        }

        // Row i shows an icon when i % 3 == 1 and has sub regions when i % 3 == 2.
        static MLItemList[] Rows(int count) =>
            Enumerable.Range(0, count).Select(i => new MLItemList { text = "r" + i, showIcon = i % 3 == 1, hasSubRegions = i % 3 == 2 }).ToArray();

        static void Pump(int ms = 300)
        {
            var end = DateTime.Now.AddMilliseconds(ms);
            // Always waits the full time, sleeping 10 ms between passes, rather than stopping when
            // the queue is empty.
            while (DateTime.Now < end) { Application.DoEvents(); Thread.Sleep(10); }
        }

        static void Xdotool(string args)
        {
            // Waits for xdotool to exit, then pumps so the window handles the input it generated.
            Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false }).WaitForExit();
            Pump();
        }

        static void Pointer(Control c, Point p, string then = "")
        {
            var s = c.PointToScreen(p);
            Xdotool("mousemove " + s.X + " " + s.Y + " " + then);
        }

        static Color Pixel(Control c, Point p)
        {
            using (var b = new Bitmap(1, 1))
            {
                // Samples the real screen, so anything covering the form changes the result. The
                // color is rebuilt from its ARGB value so it compares equal to the FromArgb
                // constants.
                using (var g = Graphics.FromImage(b)) g.CopyFromScreen(c.PointToScreen(p), Point.Empty, new Size(1, 1));
                return Color.FromArgb(b.GetPixel(0, 0).ToArgb());
            }
        }

        /// <summary>
        /// The lists are children of the explorer's children, so they are gathered one level down,
        /// in control order.
        /// </summary>
        List<MLCustomList.MLCustomList> Lists() =>
            explorer.Controls.Cast<Control>().SelectMany(c => c.Controls.OfType<MLCustomList.MLCustomList>()).ToList();

        static MLCustomScrollbar Bar(Control c) => c.Controls.OfType<MLCustomScrollbar>().Single();

        /// <summary>
        /// At ItemHeight 20, row i's middle is at row * 20 + 10; x = 200 falls on the text.
        /// </summary>
        static Point Text(int row) => new Point(200, row * 20 + 10);
        static Point IconAt(MLCustomList.MLCustomList list, int row) =>
            new Point(list.GetItemRectangle(row).Right - list.IconBorderSize - Bar(list).Width - 8, row * 20 + 10);

        [Fact]
        public void List_draws_stripes_selection_and_icon_states()
        {
            var list = Lists().Single();
            // Row 6 has no icon, and its 80-character text must leave the icon column in the
            // stripe color, as checked below.
            list.Items[6] = new MLItemList { text = new string('W', 80) };
            // Clicking row 3 selects it. Rows 0 and 1 then show that stripes start with
            // FirstLineColor on row 0 and alternate with BackColor.
            Pointer(list, Text(3), "click 1");
            Assert.Equal(First, Pixel(list, Text(0)));
            var besideIcon = IconAt(list, 6);
            Assert.All(Enumerable.Range(-8, 16), dx => Assert.Equal(First, Pixel(list, new Point(besideIcon.X + dx, besideIcon.Y))));
            Assert.Equal(Back, Pixel(list, Text(1)));
            Assert.Equal(Selected, Pixel(list, Text(3)));
            Assert.Equal(First, Pixel(list, IconAt(list, 0)));
            // An icon row shows IconDefault, a sub-region row shows IconSubRegions, and row 0,
            // with neither, shows only its stripe.
            Assert.Equal(IconDefault, Pixel(list, IconAt(list, 1)));
            Assert.Equal(IconSub, Pixel(list, IconAt(list, 2)));

            // Hover, press and release must show IconMouseOver, IconMouseDown and IconMouseOver
            // again.
            Pointer(list, IconAt(list, 1));
            Assert.Equal(IconOver, Pixel(list, IconAt(list, 1)));
            Xdotool("mousedown 1");
            Assert.Equal(IconDown, Pixel(list, IconAt(list, 1)));
            Xdotool("mouseup 1");
            Assert.Equal(IconOver, Pixel(list, IconAt(list, 1)));

            // The press on row 1's icon selected that row; once another control takes focus, it
            // shows SelectedDefocusColor.
            Pointer(elsewhere, new Point(5, 5), "click 1");
            Assert.Equal(Defocus, Pixel(list, Text(1)));
        }

        [Fact]
        public void Clicks_raise_the_icon_handler_only_on_an_icon_row_s_icon_and_the_item_handler_elsewhere()
        {
            var list = Lists().Single();
            // The first click on row 1's icon counts as an icon click. Clicking that now-selected
            // row's text raises neither handler. Row 3's text is an item click, and the same spot
            // on sub-region row 2 also counts as an item click.
            Pointer(list, IconAt(list, 1), "click 1");
            Assert.Equal((1, 0), (iconClicks, itemClicks));
            Pointer(list, Text(1), "click 1");
            Assert.Equal((1, 0), (iconClicks, itemClicks));
            Pointer(list, Text(3), "click 1");
            Assert.Equal((1, 1), (iconClicks, itemClicks));
            Pointer(list, IconAt(list, 2), "click 1");
            Assert.Equal((1, 2), (iconClicks, itemClicks));
        }

        [Fact]
        public void Vertical_bar_shows_on_overflow_follows_TopIndex_and_the_wheel_moves_it()
        {
            var list = Lists().Single();
            var bar = Bar(list);
            var values = new List<int>();
            bar.ValueChanged += (s, e) => values.Add(bar.Value);
            Assert.True(bar.Visible);
            // The list pushes TopIndex into its bar when it paints, hence Invalidate and Pump
            // before comparing.
            list.TopIndex = 10;
            list.Invalidate();
            Pump();
            Assert.Equal(list.TopIndex, bar.Value);
            // xdotool button 5 is one wheel-down step; the recorded ValueChanged values must
            // include TopIndex + 1.
            Pointer(list, Text(2), "click 5");
            Assert.Contains(list.TopIndex + 1, values);

            // Three rows fit in 260 pixels, so a restarted list hides its bar; null handlers are
            // accepted.
            explorer.StartList(Rows(3), null, null);
            Pump();
            Assert.False(Bar(Lists().Single()).Visible);
        }

        [Fact]
        public void A_row_that_is_not_an_MLItemList_makes_painting_throw()
        {
            Exception thrown = null;
            ThreadExceptionEventHandler handler = (s, e) => thrown = thrown ?? e.Exception;
            Application.ThreadException += handler;
            try
            {
                // Painting a string row throws ArrayTypeMismatchException inside the message loop,
                // so it surfaces through Application.ThreadException.
                Lists().Single().Items.Insert(0, "not an MLItemList");
                Pump();
            }
            finally { Application.ThreadException -= handler; }
            Assert.IsType<ArrayTypeMismatchException>(thrown);
        }

        [Fact]
        public void Explorer_appends_and_trims_columns_from_the_focused_list_and_scrolls_when_they_do_not_fit()
        {
            // Each item click appends a 4-row column after the clicked one.
            onItemClick = () => explorer.AppendCustomList(Rows(4));
            Pointer(Lists()[0], Text(0), "click 1");
            Assert.Equal(2, Lists().Count);
            // Two columns fit without the explorer's bar. A third makes it visible and scrolls the
            // panel right, which gives a negative AutoScrollPosition.X.
            Assert.False(Bar(explorer).Visible);
            Assert.Same(Lists()[0].Items[0], explorer.SelectedItem());

            Pointer(Lists()[1], Text(3), "click 1");
            Assert.Equal(3, Lists().Count);
            Assert.Same(Lists()[1].Items[3], explorer.SelectedItem());
            Assert.True(Bar(explorer).Visible);
            Assert.True(explorer.Controls.OfType<Panel>().Single().AutoScrollPosition.X < 0);

            // AppendCustomList replaces every column after the focused one: with column 0 focused,
            // three columns become two, the new one holding 7 rows. An empty array only removes
            // the columns after it.
            Lists()[0].Focus();
            explorer.AppendCustomList(Rows(7));
            Assert.Equal(2, Lists().Count);
            Assert.Equal(7, Lists()[1].Items.Count);
            Lists()[1].Focus();
            // A focused list with no selection, or focus outside the lists, gives a null
            // SelectedItem.
            Assert.Null(explorer.SelectedItem());
            Lists()[0].Focus();
            explorer.AppendCustomList(new MLItemList[0]);
            Assert.Single(Lists());
            Pointer(elsewhere, new Point(5, 5), "click 1");
            Assert.Null(explorer.SelectedItem());

            // StartList discards all columns and starts again with one.
            explorer.StartList(Rows(2), null, null);
            Assert.Single(Lists());
            Assert.Equal(2, Lists()[0].Items.Count);
        }

        [Fact]
        public void Scrollbar_keeps_Value_in_range_raises_ValueChanged_on_real_changes_and_steps_by_arrow_track_and_thumb()
        {
            var bar = new MLCustomScrollbar(true) { Location = new Point(480, 0), Height = 150, Maximum = 99, LargeChange = 10, SmallChange = 1 };
            int changes = 0;
            bar.ValueChanged += (s, e) => changes++;
            form.Controls.Add(bar);
            bar.BringToFront();
            Pump();
            // Maximum 99 and LargeChange 10 give MaxValue 90. 500 clamps to 90 and -5 to 0, both
            // real changes. Setting 0 again raises nothing, so the count is 2.
            bar.Value = 500;
            Assert.Equal(90, bar.Value);
            bar.Value = -5;
            bar.Value = 0;
            Assert.Equal((0, 2), (bar.Value, changes));

            // In this 150-pixel bar, y 145 hits the down arrow (+1), y 5 the up arrow (-1) and y
            // 120 the track below the thumb (+10). Pressing at y 30 grabs the thumb, and dragging
            // it to the bottom clamps at 90.
            Pointer(bar, new Point(7, 145), "click 1");
            Assert.Equal(1, bar.Value);
            Pointer(bar, new Point(7, 5), "click 1");
            Assert.Equal(0, bar.Value);
            Pointer(bar, new Point(7, 120), "click 1");
            Assert.Equal(10, bar.Value);
            Pointer(bar, new Point(7, 30), "mousedown 1");
            Pointer(bar, new Point(7, 149), "mouseup 1");
            Assert.Equal(90, bar.Value);
        }

        [Fact]
        public void Word_helpers_keep_the_wheel_delta_sign_and_pack_words()
        {
            // HiWord sign-extends, so a high word of 0xFF88 reads as -120, a wheel-down delta.
            // MakeLong puts its second argument high: 20 * 65536 + 10 = 1310730.
            Assert.Equal(-120, Win32.HiWord(unchecked((int)0xFF880000)));
            Assert.Equal(120, Win32.HiWord(0x00780000));
            Assert.Equal(0x5678, Win32.LoWord(0x12345678));
            Assert.Equal(1310730, Win32.MakeLong(10, 20));
        }
    }
}
