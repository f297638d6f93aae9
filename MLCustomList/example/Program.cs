/*
 * Demo window with an MLExplorer filling it and a label docked below. The first column gets 20
 * rows. Each item click appends a fresh 8-row column named by the next letter. Each icon click
 * writes the selected item's text into the label. The icons are solid 16×16 squares, one color per
 * state.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MLCustomList;

namespace Example
{
    /// <summary>
    /// An MLExplorer: clicking a row opens the next column, clicking a selected row's icon names
    /// the row in the label below.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// A 16×16 bitmap cleared to one color.
        /// </summary>
        static Image Icon(Color color)
        {
            var image = new Bitmap(16, 16);
            using (var g = Graphics.FromImage(image))
                g.Clear(color);
            return image;
        }

        static MLItemList[] Rows(string prefix, int count)
        {
            var rows = new MLItemList[count];
            for (int i = 0; i < count; i++)
                rows[i] = new MLItemList { text = prefix + " row " + i + " with a rather long name", showIcon = i % 3 == 1, hasSubRegions = i % 3 == 2, tag = i };
            return rows;
        }

        [STAThread]
        public static void Main()
        {
            var form = new Form { Text = "MLExplorer example", ClientSize = new Size(500, 330) };
            var label = new Label { Dock = DockStyle.Bottom, Height = 30, Text = "Click a row, or the icon of a selected row" };
            var explorer = new MLExplorer
            {
                Dock = DockStyle.Fill,
                BackColor = Color.White,
                FirstLineColor = Color.FromArgb(230, 236, 245),
                SelectedColor = Color.SteelBlue,
                SelectedDefocusColor = Color.LightSteelBlue,
                ItemHeight = 24,
                LeftBorderSize = 4,
                IconBorderSize = 4,
                IconDefault = Icon(Color.Gray),
                IconMouseOver = Icon(Color.Orange),
                IconMouseDown = Icon(Color.Red),
                IconSubRegions = Icon(Color.Green),
            };
            // Counts appended columns. 'B' + column % 25 cycles the letters B to Z: column 0 gives
            // B, 24 gives Z, and 25 wraps back to B.
            int column = 0;
            // The first handler answers icon clicks and the second item clicks.
            explorer.StartList(Rows("A", 20),
                (sender, e) => label.Text = "Icon of " + explorer.SelectedItem().text,
                (sender, e) => explorer.AppendCustomList(Rows(((char)('B' + column++ % 25)).ToString(), 8)));
            form.Controls.Add(explorer);
            form.Controls.Add(label);
            Application.Run(form);
        }
    }
}
