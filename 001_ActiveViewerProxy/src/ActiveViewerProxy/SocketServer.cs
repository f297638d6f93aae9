using ActiveViewerProxy;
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
        Socket socket;
        Socket listener;
        int port;
        String incomingPassword=null;
        VNCController myVNCController = null;
        Form1 parent = null;
        int clientNo = 0;
        System.Threading.Thread handlerThread = null;
        public SocketServer(Form1 parent, VNCController vncc,int port, String incomingPassword)
        {
            this.parent = parent;
            this.port = port;
            myVNCController = vncc;
            this.incomingPassword = incomingPassword;
        }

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
            IPEndPoint localEndPoint = new IPEndPoint(IPAddress.Parse("0.0.0.0"), port);
            listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            listener.Bind(localEndPoint);
            listener.Listen(10);
            while (true)
            {
                socket = listener.Accept();
                int number = clientNo++;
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
                NetworkStream streamSend = new NetworkStream(socket, FileAccess.ReadWrite, true);

                String getLine;
                int c;
                do
                {
                    getLine = "";
                    c = 0;
                    while ((c = streamSend.ReadByte()) != '\n')
                    {
                        if (c < 0) throw new EndOfStreamException();
                        getLine += (char)c;
                    }
                } while (!getLine.StartsWith("\r") && !getLine.StartsWith("\n"));
                byte outBufferSize = (byte)streamSend.ReadByte();
                byte[] tcpBuffer = new BinaryReader(streamSend).ReadBytes(outBufferSize);
                int counter = 0;
                int pwdLength = tcpBuffer[counter++];
                String myIncomingPassword = "";
                for (int i = 0; i < pwdLength; i++)
                {
                    myIncomingPassword += (char)tcpBuffer[counter++];
                }
                Int32 x = (Int32)tcpBuffer[counter++] * 256 + (Int32)tcpBuffer[counter++];
                Int32 y = (Int32)tcpBuffer[counter++] * 256 + (Int32)tcpBuffer[counter++];
                Int32 w = (Int32)tcpBuffer[counter++] * 256 + (Int32)tcpBuffer[counter++];
                Int32 h = (Int32)tcpBuffer[counter++] * 256 + (Int32)tcpBuffer[counter++];
                bool inc = (tcpBuffer[counter++] != (byte)0);
                parent.BeginInvoke(new MethodInvoker(delegate
                {
                    parent.status.Text = "Request for x=" + x + ", y=" + y + ", width=" + w + ", height=" + h + ", incremental=" + inc;
                    parent.Refresh();
                }));
                int eventCount = tcpBuffer[counter++];
                if (myIncomingPassword != incomingPassword)
                {
                    eventCount = 0;
                }
                for (int i = 0; i < eventCount; i++)
                {
                    byte type = tcpBuffer[counter++];
                    if (type == (Byte)0)
                    {
                        Byte key1 = tcpBuffer[counter++];
                        Byte key2 = tcpBuffer[counter++];
                        Byte down = tcpBuffer[counter++];
                        Int32 key = (Int32)key1 * 256 + (Int32)key2;
                        bool downx = (down != (byte)0);
                        myVNCController.rfb.writeKeyEvent(key, downx);
                    }
                    else if (type == (byte)1)
                    {
                        Byte x1 = tcpBuffer[counter++];
                        Byte x2 = tcpBuffer[counter++];
                        Byte y1 = tcpBuffer[counter++];
                        Byte y2 = tcpBuffer[counter++];
                        Byte mask = tcpBuffer[counter++];
                        Int32 xx = (Int32)x1 * 256 + (Int32)x2;
                        Int32 yy = (Int32)y1 * 256 + (Int32)y2;
                        myVNCController.rfb.writePointerEvent(xx,yy, mask);
                    }
                }
                String result = "HTTP/1.1 200 Ooookay\r\nContent-Type: application/octet-stream\r\n";
                byte[] hand = Encoding.ASCII.GetBytes(result);
                streamSend.Write(hand, 0, hand.Length);
                object[] updates = myVNCController.rectangleQueue.ToArray();
                MemoryStream dataComposer = new MemoryStream();

                byte[] startCheck = { (byte)'A', (byte)'V', (byte)'P', (byte)'I' };
                dataComposer.Write(startCheck, 0, startCheck.Length);

                if (myIncomingPassword != incomingPassword)
                {
                    dataComposer.WriteByte((byte)1); //Return code 1: incorrect password
                }
                else
                {
                    dataComposer.WriteByte((byte)0); //Return code
                    dataComposer.WriteByte((byte)(myVNCController.rfb.framebufferWidth / 256));
                    dataComposer.WriteByte((byte)(myVNCController.rfb.framebufferWidth % 256));
                    dataComposer.WriteByte((byte)(myVNCController.rfb.framebufferHeight / 256));
                    dataComposer.WriteByte((byte)(myVNCController.rfb.framebufferHeight % 256));
                    MemoryStream ms = new MemoryStream();
                    for (int i = 0; i < updates.Length; i++)
                    {
                        ms.SetLength(0);
                        Rectangle rect = (Rectangle)updates[i];
                        Bitmap dest = new Bitmap(rect.Width, rect.Height, myVNCController.bmp.PixelFormat);
                        Graphics g = Graphics.FromImage(dest);
                        Rectangle destRect = new Rectangle(0, 0, rect.Width, rect.Height);
                        g.DrawImage(myVNCController.bmp, destRect, rect.X, rect.Y, rect.Width, rect.Height, GraphicsUnit.Pixel);
                        if (Form1.isDemo)
                        {
                            Color color = Color.Red;
                            Brush aBrush = new SolidBrush(color);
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
                        byte[] updatebuff = ms.ToArray();
                        int updatebufflen = updatebuff.Length;
                        dataComposer.WriteByte((byte)(rect.X / 256));
                        dataComposer.WriteByte((byte)(rect.X % 256));
                        dataComposer.WriteByte((byte)(rect.Y / 256));
                        dataComposer.WriteByte((byte)(rect.Y % 256));
                        dataComposer.WriteByte((byte)(updatebufflen / 256));
                        dataComposer.WriteByte((byte)(updatebufflen % 256));
                        dataComposer.Write(updatebuff, 0, updatebufflen);
                    }
                }
                dataComposer.Flush();
                byte[] oubuff = dataComposer.ToArray();
                String outjj = "Content-length: " + oubuff.Length + "\r\n\r\n";
                byte[] outjjByte = Encoding.ASCII.GetBytes(outjj);
                streamSend.Write(outjjByte, 0, outjjByte.Length);
                streamSend.Write(oubuff, 0, oubuff.Length);
                streamSend.Flush();
                streamSend.Close();
                socket.Close();
                socket = null;
                myVNCController.rectangleQueue.RemoveRange(0, updates.Length);
                myVNCController.writeUpdateRequest(x, y, w, h, inc);
            }
            catch (Exception ex)
            {
                if (socket != null)
                {
                    socket.Close();
                }
                socket = null;
            }
        }
    }
}
