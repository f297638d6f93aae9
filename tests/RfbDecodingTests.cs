/*
 * Tests the RFB client against a scripted loopback server. The first test plays the server side of
 * a version 3.3 handshake on a background thread, then sends a bell, a cut-text message and one
 * framebuffer update holding raw and hextile rectangles. It checks the queued rectangles and
 * sampled bitmap pixels. The second test checks that the CopyRect source position is read
 * big-endian, and that signed bytes convert to characters.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ActiveViewerProxy;
using Xunit;

namespace Program.Tests
{
    public class RfbDecodingTests
    {
        const byte Red = 0x07, Green = 0x38, Blue = 0xC0, White = 0xFF;

        /// <summary>
        /// Big-endian encoders; for example, Card16(258) gives { 1, 2 }.
        /// </summary>
        static byte[] Card16(int v) => new[] { (byte)(v >> 8), (byte)v };
        static byte[] Card32(int v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
        /// <summary>
        /// Builds a 12-byte rectangle header: x, y, width and height as CARD16, then the encoding
        /// as a signed 32-bit value.
        /// </summary>
        static byte[] RectHeader(int x, int y, int w, int h, int encoding)
        {
            var m = new MemoryStream();
            foreach (var b in new[] { Card16(x), Card16(y), Card16(w), Card16(h), Card32(encoding) }) m.Write(b, 0, b.Length);
            return m.ToArray();
        }

        /// <summary>
        /// Loops because a single Read may return fewer bytes than asked for; the bytes read are
        /// thrown away.
        /// </summary>
        static void ReadExactly(Stream s, int count)
        {
            var buffer = new byte[count];
            for (int read = 0; read < count;) read += s.Read(buffer, read, count - read);
        }

        [Fact]
        public void Reader_draws_raw_and_hextile_rectangles_in_bitmap_coordinates_and_passes_over_bell_and_cut_text()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var server = new Thread(() =>
            {
                using (var client = listener.AcceptTcpClient())
                {
                    var s = client.GetStream();
                    var m = new MemoryStream();
                    Action<byte[]> put = b => m.Write(b, 0, b.Length);
                    put(Encoding.ASCII.GetBytes("RFB 003.003\n"));
                    s.Write(m.ToArray(), 0, (int)m.Length);
                    // Consumes the client's 12-byte version string before answering with security
                    // type 1.
                    ReadExactly(s, 12);
                    s.Write(Card32(1), 0, 4);                        // NoAuth
                    ReadExactly(s, 1);                                // ClientInit
                    m.SetLength(0);
                    // ServerInit: a 64x64 framebuffer, a 16-byte pixel format and a 4-byte desktop
                    // name.
                    put(Card16(64)); put(Card16(64));
                    put(new byte[] { 32, 24, 0, 1, 0, 255, 0, 255, 0, 255, 16, 8, 0, 0, 0, 0 });
                    put(Card32(4)); put(Encoding.ASCII.GetBytes("fake"));
                    s.Write(m.ToArray(), 0, (int)m.Length);
                    // The exact byte counts must match what the client sends, or the server would
                    // block here or fall out of step with the client.
                    ReadExactly(s, 12 + 20 + 10);                     // SetEncodings, SetPixelFormat, the update request

                    m.SetLength(0);
                    put(new byte[] { 2 });                            // Bell
                    // Message type 3 with three padding bytes, then a 5-byte text length. The
                    // reader must skip this text and the bell before the update.
                    put(new byte[] { 3, 0, 0, 0 }); put(Card32(5)); put(Encoding.ASCII.GetBytes("hello"));
                    // Message type 0, one padding byte, then a count of three rectangles.
                    put(new byte[] { 0, 0 }); put(Card16(3));
                    put(RectHeader(10, 20, 2, 2, 0));
                    // One byte per pixel, matching the pixel format the client set, so Red, Green,
                    // Blue and White decode to the colours asserted below.
                    put(new[] { Red, Green, Blue, White });
                    put(RectHeader(20, 30, 20, 16, 5));
                    // Tile 1: background blue, foreground red, one 4x5 subrect at (2,3).
                    put(new byte[] { 2 | 4 | 8, Blue, Red, 1, (2 << 4) | 3, (3 << 4) | 4 });
                    // Tile 2 (4x16): the background stays blue, one green 1x1 subrect of its own colour.
                    put(new byte[] { 8 | 16, 1, Green, 0, 0 });
                    // Starts at x 50; it is encoding 5 (hextile) with subencoding 1, which sends
                    // the tile as raw pixels.
                    put(RectHeader(50, 40, 2, 1, 5));
                    put(new byte[] { 1, Red, Green });                // a raw tile
                    s.Write(m.ToArray(), 0, (int)m.Length);
                    // Keeps the socket open while the client decodes; disposing the client would
                    // close the stream under the reader.
                    Thread.Sleep(3000);
                }
            }) { IsBackground = true };
            server.Start();

            var controller = new VNCController(null);
            controller.Host = "127.0.0.1";
            controller.Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            controller.connect();
            // The request origin (10, 20) is subtracted from each rectangle. For example, the
            // hextile at (20, 30) lands at (10, 10).
            controller.writeUpdateRequest(10, 20, 176, 208, true);
            ActiveViewerProxyTests.WaitFor(() => controller.rectangleQueue.Count >= 3);

            // These are the three rectangles translated by the request origin; the bell and cut
            // text add no entries.
            Assert.Equal(new object[] { new Rectangle(0, 0, 2, 2), new Rectangle(10, 10, 20, 16), new Rectangle(40, 20, 2, 1) },
                controller.rectangleQueue.ToArray());
            Func<int, int, Color> at = controller.bmp.GetPixel;
            Assert.Equal(Color.FromArgb(255, 0, 0), at(0, 0));
            Assert.Equal(Color.FromArgb(0, 255, 0), at(1, 0));
            Assert.Equal(Color.FromArgb(0, 0, 255), at(0, 1));
            Assert.Equal(Color.FromArgb(255, 255, 255), at(1, 1));
            Assert.Equal(Color.FromArgb(0, 0, 255), at(10, 10));
            // The 4x5 red subrect at tile offset (2, 3) covers (12, 13) through (15, 17), so (16,
            // 13) and (12, 18) stay blue.
            Assert.Equal(Color.FromArgb(255, 0, 0), at(12, 13));
            Assert.Equal(Color.FromArgb(255, 0, 0), at(15, 17));
            Assert.Equal(Color.FromArgb(0, 0, 255), at(16, 13));
            Assert.Equal(Color.FromArgb(0, 0, 255), at(12, 18));
            // The second tile begins 16 pixels into the rectangle, at x 26. Only its first pixel
            // is green, and its background is blue, carried over from tile 1.
            Assert.Equal(Color.FromArgb(0, 255, 0), at(26, 10));
            Assert.Equal(Color.FromArgb(0, 0, 255), at(27, 10));
            Assert.Equal(Color.FromArgb(255, 0, 0), at(40, 20));
            Assert.Equal(Color.FromArgb(0, 255, 0), at(41, 20));
            controller.disconnect();
            listener.Stop();
        }

        [Fact]
        public void CopyRect_source_is_read_big_endian_and_signed_bytes_convert_to_chars()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var rfb = new RFBProto("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            using (var server = listener.AcceptTcpClient())
            {
                server.GetStream().Write(new byte[] { 1, 2, 0, 3 }, 0, 4);
                rfb.readCopyRect();
            }
            // Bytes { 1, 2 } give 1*256+2 = 258, and { 0, 3 } give 3.
            Assert.Equal((258, 3), (rfb.copyRectSrcX, rfb.copyRectSrcY));
            rfb.close();
            listener.Stop();
            Assert.Equal("RFB", new string(SupportClass.ToCharArray(new sbyte[] { 82, 70, 66 })));
        }
    }
}
