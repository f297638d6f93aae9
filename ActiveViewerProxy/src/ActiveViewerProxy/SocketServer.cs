/*
 * Serves an HTTP-like endpoint that bridges remote clients to the VNC connection held by a
 * VNCController. start runs an accept loop on a background thread, and each accepted socket gets
 * its own handler thread. A handler parses a compact binary request, forwards key and pointer
 * events to rfb, and replies with the framebuffer size and a PNG for each queued rectangle. It
 * then removes the rectangles it sent from the shared queue and asks the server for the next
 * update. UI status text is updated through the parent form.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;

namespace ActiveViewerProxy
{
    public class SocketServer
    {
        /// <summary>
        /// Holds the most recently accepted connection; stop and close act on this one socket, and
        /// each handler uses its own parameter instead.
        /// </summary>
        Socket socket;
        Socket listener;
        int port;
        String incomingPassword=null;
        VNCController myVNCController = null;
        Form1 parent = null;
        int clientNo = 0;
        System.Threading.Thread handlerThread = null;
        /// <summary>
        /// Only stores settings; nothing listens until start is called.
        /// </summary>
        public SocketServer(Form1 parent, VNCController vncc,int port, String incomingPassword)
        {
            this.parent = parent;
            this.port = port;
            myVNCController = vncc;
            this.incomingPassword = incomingPassword;
        }

        /// <summary>
        /// Aborts the accept thread, then closes the listener and the last accepted socket; handler
        /// threads already running are left to finish.
        /// </summary>
        public void stop()
        {
            if (handlerThread != null)
            {
                handlerThread.Abort();
            }
            if (listener != null)
            {
                listener.Close();
            }
            if(socket!=null)
            {
                socket.Close();
            }
        }

        public void start()
        {
            handlerThread = new System.Threading.Thread(new System.Threading.ThreadStart(doWorkThread));
            handlerThread.IsBackground = true;
            handlerThread.Start();
        }

        public void doWorkThread()
        {
            // Binds to every IPv4 interface on the configured port, with a backlog of 10 pending
            // connections.
            IPEndPoint localEndPoint = new IPEndPoint(IPAddress.Any, port);
            listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            listener.Bind(localEndPoint);
            listener.Listen(10);
            while (true)
            {
                socket = listener.Accept();
                // number is copied into a local so the status text shows the count at accept time,
                // not a later value of clientNo.
                int number = clientNo++;
                // BeginInvoke moves the status update onto the form's UI thread, since WinForms
                // controls must be touched only from the thread that owns them.
                parent.BeginInvoke(new MethodInvoker(delegate
                {
                    parent.status.Text = "Received new client: " + number;
                    parent.Refresh();
                }));
                try
                {
                    System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(handleConnection));
                    thread.IsBackground = true;
                    thread.Start(socket);
                }
                catch (Exception ex)
                {
 
                }
            }
        }

        public void close()
        {
            socket.Close();
        }

        public void handleConnection(object client)
        {
            Socket socket = (Socket)client;
            try
            {
                NetworkStream stream = new NetworkStream(socket, FileAccess.ReadWrite, true);

                String getLine;
                int c;
                do
                {
                    getLine = "";
                    // Reads header lines byte by byte up to '\n', which is not added to getLine.
                    // The loop ends at a line whose first char is '\r', such as the blank CRLF
                    // line after the headers. A stream that closes mid-header throws and ends in
                    // the catch.
                    while ((c = stream.ReadByte()) != '\n')
                    {
                        if (c < 0) throw new EndOfStreamException();
                        getLine += (char)c;
                    }
                } while (!getLine.StartsWith("\r") && !getLine.StartsWith("\n"));
                // After the headers, a single byte gives the body length, so the body is at most
                // 255 bytes. A shorter read makes later indexing throw, and the connection is then
                // closed.
                byte bodyLength = (byte)stream.ReadByte();
                byte[] tcpBuffer = new BinaryReader(stream).ReadBytes(bodyLength);
                int counter = 0;
                // Body layout: password length and password bytes; x, y, w, h as big-endian 16-bit
                // values; an incremental flag; an event count; then the events.
                int pwdLength = tcpBuffer[counter++];
                String myIncomingPassword = "";
                for (int i = 0; i < pwdLength; i++)
                {
                    myIncomingPassword += (char)tcpBuffer[counter++];
                }
                Int32 x = tcpBuffer[counter++] * 256 + tcpBuffer[counter++];
                Int32 y = tcpBuffer[counter++] * 256 + tcpBuffer[counter++];
                Int32 w = tcpBuffer[counter++] * 256 + tcpBuffer[counter++];
                Int32 h = tcpBuffer[counter++] * 256 + tcpBuffer[counter++];
                bool inc = (tcpBuffer[counter++] != 0);
                parent.BeginInvoke(new MethodInvoker(delegate
                {
                    parent.status.Text = "Request for x=" + x + ", y=" + y + ", width=" + w + ", height=" + h + ", incremental=" + inc;
                    parent.Refresh();
                }));
                int eventCount = tcpBuffer[counter++];
                // A wrong password zeroes the event count so no input is forwarded, but the
                // request is still answered with return code 1.
                if (myIncomingPassword != incomingPassword)
                {
                    eventCount = 0;
                }
                for (int i = 0; i < eventCount; i++)
                {
                    // A type 0 event uses 3 more bytes (16-bit key, down flag) and a type 1 event
                    // uses 5 (16-bit x, 16-bit y, mask). Any other type consumes only its type
                    // byte.
                    byte type = tcpBuffer[counter++];
                    if (type == 0)
                    {
                        Byte key1 = tcpBuffer[counter++];
                        Byte key2 = tcpBuffer[counter++];
                        Byte down = tcpBuffer[counter++];
                        Int32 key = key1 * 256 + key2;
                        myVNCController.rfb.writeKeyEvent(key, down != 0);
                    }
                    else if (type == 1)
                    {
                        Byte x1 = tcpBuffer[counter++];
                        Byte x2 = tcpBuffer[counter++];
                        Byte y1 = tcpBuffer[counter++];
                        Byte y2 = tcpBuffer[counter++];
                        Byte mask = tcpBuffer[counter++];
                        Int32 xx = x1 * 256 + x2;
                        Int32 yy = y1 * 256 + y2;
                        // The mask byte is passed as the button number, which writePointerEvent
                        // turns into a single-bit mask.
                        myVNCController.rfb.writePointerEvent(xx,yy, mask);
                    }
                }
                String header = "HTTP/1.1 200 Ooookay\r\nContent-Type: application/octet-stream\r\n";
                byte[] headerBytes = Encoding.ASCII.GetBytes(header);
                stream.Write(headerBytes, 0, headerBytes.Length);
                // Snapshot the queue so rectangles added while the reply is built are kept for a
                // later request.
                object[] updates = myVNCController.rectangleQueue.ToArray();
                MemoryStream dataComposer = new MemoryStream();

                // Reply body: "AVPI", a return code, then on success the 16-bit width and height
                // and, per rectangle, 16-bit x, 16-bit y, 16-bit PNG length and the PNG bytes.
                byte[] startCheck = { (byte)'A', (byte)'V', (byte)'P', (byte)'I' };
                dataComposer.Write(startCheck, 0, startCheck.Length);

                if (myIncomingPassword != incomingPassword)
                {
                    dataComposer.WriteByte(1); //Return code 1: incorrect password
                }
                else
                {
                    dataComposer.WriteByte(0); //Return code
                    dataComposer.WriteByte((byte)(myVNCController.rfb.framebufferWidth / 256));
                    dataComposer.WriteByte((byte)(myVNCController.rfb.framebufferWidth % 256));
                    dataComposer.WriteByte((byte)(myVNCController.rfb.framebufferHeight / 256));
                    dataComposer.WriteByte((byte)(myVNCController.rfb.framebufferHeight % 256));
                    MemoryStream ms = new MemoryStream();
                    for (int i = 0; i < updates.Length; i++)
                    {
                        ms.SetLength(0);
                        Rectangle rect = (Rectangle)updates[i];
                        // Copies the rectangle's region of the shared bitmap into a new bitmap of
                        // the same pixel format, so each PNG holds only that area.
                        Bitmap dest = new Bitmap(rect.Width, rect.Height, myVNCController.bmp.PixelFormat);
                        Graphics g = Graphics.FromImage(dest);
                        Rectangle destRect = new Rectangle(0, 0, rect.Width, rect.Height);
                        g.DrawImage(myVNCController.bmp, destRect, rect.X, rect.Y, rect.Width, rect.Height, GraphicsUnit.Pixel);
                        // In demo mode the word DEMO is drawn in red, centered in each rectangle,
                        // before encoding.
                        if (Form1.isDemo)
                        {
                            Brush aBrush = new SolidBrush(Color.Red);
                            Font font = new Font(FontFamily.GenericSansSerif, 12, FontStyle.Bold);
                            SizeF size = g.MeasureString("DEMO", font);
                            StringFormat currentFormat = new StringFormat();
                            g.DrawString("DEMO", font, aBrush, (rect.Width / 2) - (size.Width/2),  (rect.Height / 2) - (size.Height / 2), currentFormat);
                            g.Flush();
                            currentFormat.Dispose();
                            font.Dispose();
                            aBrush.Dispose();
                        }
                        g.Dispose();
                        dest.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                        dest.Dispose();
                        byte[] png = ms.ToArray();
                        int pngLength = png.Length;
                        // Two-byte fields written as value / 256 then value % 256: pngLength 1000
                        // becomes 3 and 232, so each field holds at most 65535.
                        dataComposer.WriteByte((byte)(rect.X / 256));
                        dataComposer.WriteByte((byte)(rect.X % 256));
                        dataComposer.WriteByte((byte)(rect.Y / 256));
                        dataComposer.WriteByte((byte)(rect.Y % 256));
                        dataComposer.WriteByte((byte)(pngLength / 256));
                        dataComposer.WriteByte((byte)(pngLength % 256));
                        dataComposer.Write(png, 0, pngLength);
                    }
                }
                dataComposer.Flush();
                byte[] content = dataComposer.ToArray();
                // Content-length is sent after the body is composed because the length is only
                // known then; the blank line ends the headers.
                String lengthHeader = "Content-length: " + content.Length + "\r\n\r\n";
                byte[] lengthHeaderBytes = Encoding.ASCII.GetBytes(lengthHeader);
                stream.Write(lengthHeaderBytes, 0, lengthHeaderBytes.Length);
                stream.Write(content, 0, content.Length);
                stream.Flush();
                stream.Close();
                socket.Close();
                socket = null;
                // Only the rectangles that were sent are removed, and only after a successful
                // write. If sending throws, the queue is unchanged and the next request sends them
                // again.
                myVNCController.rectangleQueue.RemoveRange(0, updates.Length);
                // Forwards the client's requested area to the VNC server so fresh rectangles are
                // queued for the next request.
                myVNCController.writeUpdateRequest(x, y, w, h, inc);
            }
            catch (Exception ex)
            {
                // Any parse or I/O failure just closes this client's socket and ends the handler
                // thread.
                if (socket != null)
                {
                    socket.Close();
                }
                socket = null;
            }
        }
    }
}
