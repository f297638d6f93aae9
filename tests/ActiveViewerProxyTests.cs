/*
 * Integration tests that drive Form1 end to end against real x11vnc servers on the test's X
 * display. VncServers is a class fixture started once for the class; it provides one server with a
 * password and one without, each on a free loopback port. Each test fills in the form, clicks
 * Start, and talks to the proxy over TCP with hand-built POST requests. Request writes their
 * binary body and checks the "AVPI" reply. Field reads private form state by reflection, and
 * WaitFor pumps the message loop while polling. Parallel runs are off; the tests share one
 * display, pointer and keyboard focus.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ActiveViewerProxy;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Program.Tests
{
    /// <summary>Two x11vnc servers on the test's X display: one with a password, one without.</summary>
    public sealed class VncServers : IDisposable
    {
        public const string Password = "secret";
        /// <summary>
        /// Both ports are picked when the fixture is built, before Start launches a server on each.
        /// </summary>
        public readonly int PasswordPort = FreePort();
        public readonly int NoAuthPort = FreePort();
        readonly List<Process> servers = new List<Process>();

        public VncServers()
        {
            Start(PasswordPort, "-passwd " + Password);
            Start(NoAuthPort, "-nopw");
        }

        void Start(int port, string auth)
        {
            // Each server serves the test's DISPLAY on loopback only. -forever keeps it running
            // after a viewer leaves, and -shared lets several viewers stay connected at once.
            servers.Add(Process.Start(new ProcessStartInfo("x11vnc",
                "-display " + Environment.GetEnvironmentVariable("DISPLAY") + " -rfbport " + port + " " + auth + " -localhost -forever -shared -quiet")
            { UseShellExecute = false, RedirectStandardError = true }));
            // Polls the port every 200 ms until it accepts. After 20 seconds the exception filter
            // stops matching, so the SocketException escapes and the fixture fails.
            var deadline = DateTime.Now.AddSeconds(20);
            while (true)
            {
                try { new TcpClient("127.0.0.1", port).Close(); return; }
                catch (SocketException) when (DateTime.Now < deadline) { Thread.Sleep(200); }
            }
        }

        public static int FreePort()
        {
            // Binding port 0 lets the operating system choose a free port, which is read back and
            // released for the caller to use.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Dispose()
        {
            foreach (var p in servers) { try { p.Kill(); } catch (InvalidOperationException) { } }
        }
    }

    public class ActiveViewerProxyTests : IClassFixture<VncServers>
    {
        readonly VncServers vnc;
        public ActiveViewerProxyTests(VncServers vnc) { this.vnc = vnc; }

        static Form1 StartForm(int vncPort, string vncPassword, int listenPort, string listenPassword)
        {
            var form = new Form1();
            form.Show();
            form.vncHost.Text = "localhost";
            form.vncPort.Text = vncPort.ToString();
            form.vncPassword.Text = vncPassword;
            form.listenPort.Text = listenPort.ToString();
            form.listenPassword.Text = listenPassword;
            // PerformClick runs startButton_Click on this thread. On return, the status already
            // shows either "Connected ..." or the error.
            form.startButton.PerformClick();
            return form;
        }

        static T Field<T>(object o, string name) =>
            (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

        static TcpClient Connect(int port) => new TcpClient("127.0.0.1", port) { ReceiveTimeout = 10000 };

        /// <summary>A viewer's request as SocketServer.handleConnection reads it, its body in two TCP segments; returns the body after the headers.</summary>
        static byte[] Request(int port, string password, int x, int y, int w, int h, bool full, params byte[][] events) =>
            Request(Connect(port), password, x, y, w, h, full, events);

        static byte[] Request(TcpClient connection, string password, int x, int y, int w, int h, bool full, params byte[][] events)
        {
            var body = new MemoryStream();
            // Body layout: password length byte, the ASCII password, then x, y, w and h as
            // big-endian 16-bit values, a full-update flag byte, an event count byte and the
            // events. For example, 176 is written as 0x00, 0xB0.
            body.WriteByte((byte)password.Length);
            body.Write(Encoding.ASCII.GetBytes(password), 0, password.Length);
            foreach (int v in new[] { x, y, w, h }) { body.WriteByte((byte)(v / 256)); body.WriteByte((byte)(v % 256)); }
            body.WriteByte((byte)(full ? 1 : 0));
            body.WriteByte((byte)events.Length);
            foreach (var e in events) body.Write(e, 0, e.Length);
            using (var client = connection)
            {
                var s = client.GetStream();
                var head = Encoding.ASCII.GetBytes("POST /avp HTTP/1.1\r\nHost: localhost\r\n\r\n");
                s.Write(head, 0, head.Length);
                // The body length goes out as a single byte, so bodies here stay under 256 bytes.
                // The first body byte is then sent alone, followed by a 300 ms pause and the rest,
                // so the server must assemble the body across reads.
                s.WriteByte((byte)body.Length);
                s.Write(body.ToArray(), 0, 1);
                Thread.Sleep(300);
                s.Write(body.ToArray(), 1, (int)body.Length - 1);
                var all = new MemoryStream();
                // Reads until the proxy closes the connection; ReceiveTimeout bounds each read at
                // 10 seconds.
                s.CopyTo(all);
                string text = Encoding.ASCII.GetString(all.ToArray());
                Assert.StartsWith("HTTP/1.1 200", text);
                // The Content-length header must equal the number of bytes after the blank line,
                // and the payload must start with "AVPI".
                int start = text.IndexOf("\r\n\r\n") + 4;
                Assert.Contains("Content-length: " + (all.Length - start) + "\r\n", text);
                var payload = new byte[all.Length - start];
                Array.Copy(all.ToArray(), start, payload, 0, payload.Length);
                Assert.Equal("AVPI", Encoding.ASCII.GetString(payload, 0, 4));
                return payload;
            }
        }

        /// <summary>
        /// Each event is a type byte (1 for pointer, 0 for key) followed by that event's own bytes.
        /// </summary>
        static byte[] PointerEvent(int x, int y) => Prefixed(1, new VNCPointerEvent(x, y, 0).toByteArray());
        static byte[] KeyEvent(int keysym, bool down) => Prefixed(0, new VNCKeyEvent(keysym, down).toByteArray());
        static byte[] Prefixed(byte type, byte[] bytes)
        {
            var r = new byte[bytes.Length + 1];
            r[0] = type;
            bytes.CopyTo(r, 1);
            return r;
        }

        internal static void WaitFor(Func<bool> condition)
        {
            var deadline = DateTime.Now.AddSeconds(10);
            // DoEvents lets queued UI work, such as status updates sent to the form's thread, run
            // while waiting. After 10 seconds it returns without failing and leaves the caller's
            // assert to report.
            while (!condition() && DateTime.Now < deadline) { Application.DoEvents(); Thread.Sleep(50); }
        }

        [Fact]
        public void Program_starts_in_demo_mode_without_a_key_file()
        {
            // Demo mode is fixed once by Form1's static initializer, from whether license.key lies
            // beside the program.
            Assert.False(File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "license.key")));
            Assert.True(Form1.isDemo);
            using (var form = new Form1())
            {
                form.Show();
                Assert.True(form.Visible);
                Assert.Equal("Stopped", form.status.Text);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Start_logs_in_serves_changed_rectangles_as_demo_pngs_and_Stop_closes_both(bool withPassword)
        {
            int listen = VncServers.FreePort();
            using (var form = StartForm(withPassword ? vnc.PasswordPort : vnc.NoAuthPort, withPassword ? VncServers.Password : "", listen, "pw"))
            {
                Assert.StartsWith("Connected", form.status.Text);
                var controller = Field<VNCController>(form, "controller");
                var statusThreads = new List<int>();
                form.status.TextChanged += (s, e) => statusThreads.Add(Thread.CurrentThread.ManagedThreadId);

                // The first request asks for the region; its update arrives for the next one.
                var first = Request(listen, "pw", 0, 0, 176, 208, true);
                // The reply as read here is "AVPI", a status byte (0 accepted, 1 refused), then
                // the screen width and height as big-endian 16-bit values. That makes 9 bytes when
                // no rectangle is queued yet.
                Assert.Equal(9, first.Length);
                Assert.Equal(0, first[4]);
                var screen = Screen.PrimaryScreen.Bounds;
                Assert.Equal(screen.Width, first[5] * 256 + first[6]);
                Assert.Equal(screen.Height, first[7] * 256 + first[8]);

                // Waits until the controller has queued at least one rectangle from the server's
                // update.
                WaitFor(() => controller.rectangleQueue.Count > 0);
                var second = Request(listen, "pw", 0, 0, 176, 208, true);
                Assert.Equal(0, second[4]);
                int pos = 9, rects = 0;
                while (pos < second.Length)
                {
                    // Each entry skips four bytes, reads a big-endian 16-bit length at pos + 4 and
                    // pos + 5, and decodes that many following bytes as an image; pos then
                    // advances 6 + length.
                    int length = second[pos + 4] * 256 + second[pos + 5];
                    using (var png = new Bitmap(new MemoryStream(second, pos + 6, length)))
                    {
                        bool demoMark = false;
                        for (int x = 0; x < png.Width && !demoMark; x++)
                            for (int y = 0; y < png.Height && !demoMark; y++)
                                demoMark = png.GetPixel(x, y).ToArgb() == Color.Red.ToArgb();
                        Assert.True(demoMark, "every rectangle carries the DEMO mark");
                    }
                    pos += 6 + length;
                    rects++;
                }
                Assert.True(rects > 0);
                WaitFor(() => form.status.Text.StartsWith("Request for x=0, y=0, width=176, height=208"));
                Assert.StartsWith("Request for", form.status.Text);
                // Every status change ran on the test's own thread, so updates from connection
                // handling reach the label through the form's thread.
                Assert.All(statusThreads, id => Assert.Equal(Thread.CurrentThread.ManagedThreadId, id));

                form.stopButton.PerformClick();
                // After Stop, the listen port refuses connections and the controller's RFB writer
                // is disposed.
                Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", listen));
                Assert.Throws<ObjectDisposedException>(() => controller.rfb.writer.Write((byte)0));
            }
        }

        [Fact]
        public void Start_shows_each_failure_in_status()
        {
            using (var form = StartForm(vnc.PasswordPort, "wrong", VncServers.FreePort(), "pw"))
            {
                // A wrong VNC password gives exactly "Auth failed". A port with no server gives
                // some other error, and both leave Start enabled.
                Assert.Equal("Auth failed", form.status.Text);
                form.vncPort.Text = VncServers.FreePort().ToString();
                form.startButton.PerformClick();
                Assert.False(string.IsNullOrEmpty(form.status.Text));
                Assert.DoesNotContain("Connected", form.status.Text);
                foreach (var port in new[] { "", "abc" })
                {
                    form.vncPort.Text = port;
                    form.startButton.PerformClick();
                    // Compared against int.Parse's message for the same text, so the check does
                    // not depend on the runtime's wording.
                    var parse = Assert.Throws<FormatException>(() => int.Parse(port));
                    Assert.Equal(parse.Message, form.status.Text);
                }
                Assert.True(form.startButton.Enabled);
            }
        }

        [Fact]
        public void Each_client_is_answered_on_its_own_connection_and_one_that_closes_before_a_newline_is_dropped()
        {
            int listen = VncServers.FreePort();
            using (var form = StartForm(vnc.NoAuthPort, "", listen, "pw"))
            using (var early = Connect(listen))
            {
                var first = Connect(listen);
                var second = Connect(listen);
                // Three connections are open before any request is sent. The two that send
                // requests are each answered on their own socket while early stays idle.
                Thread.Sleep(500);
                Assert.Equal(0, Request(first, "pw", 0, 0, 176, 208, true)[4]);
                Assert.Equal(0, Request(second, "pw", 0, 0, 176, 208, true)[4]);

                var s = early.GetStream();
                s.Write(Encoding.ASCII.GetBytes("POST"), 0, 4);
                // early sends "POST" with no newline and half-closes. The read of 0 bytes shows
                // the proxy closed it without any reply.
                early.Client.Shutdown(SocketShutdown.Send);
                Assert.Equal(0, s.Read(new byte[1], 0, 1));
                form.stopButton.PerformClick();
            }
        }

        [Fact]
        public void Key_and_pointer_events_reach_the_server_only_with_the_right_password()
        {
            int listen = VncServers.FreePort();
            using (var target = new Form { StartPosition = FormStartPosition.Manual, Location = new Point(400, 300), ClientSize = new Size(200, 60) })
            using (var form = StartForm(vnc.NoAuthPort, "", listen, "pw"))
            {
                var box = new TextBox { Location = new Point(10, 10), Width = 150 };
                target.Controls.Add(box);
                target.Show();
                box.Focus();
                Application.DoEvents();
                var inBox = box.PointToScreen(new Point(20, 5));

                // With the wrong password the reply is only "AVPI" and status 1. The pointer and
                // 'b' key events are not forwarded: the cursor stays away from the box and the box
                // stays empty.
                var refused = Request(listen, "bad", 0, 0, 176, 208, true, PointerEvent(inBox.X, inBox.Y), KeyEvent('b', true), KeyEvent('b', false));
                Assert.Equal(new byte[] { (byte)'A', (byte)'V', (byte)'P', (byte)'I', 1 }, refused);
                Thread.Sleep(500);
                Application.DoEvents();
                Assert.NotEqual(inBox, Cursor.Position);
                Assert.Equal("", box.Text);

                // With "pw" the pointer lands in the focused box and keysym 'a' types into it
                // through the VNC server.
                var accepted = Request(listen, "pw", 0, 0, 176, 208, true, PointerEvent(inBox.X, inBox.Y), KeyEvent('a', true), KeyEvent('a', false));
                Assert.Equal(0, accepted[4]);
                WaitFor(() => box.Text == "a");
                Assert.Equal(inBox, Cursor.Position);
                Assert.Equal("a", box.Text);
                form.stopButton.PerformClick();
            }
        }
    }
}
