/*
 * Implements the client side of the RFB 3.3 remote framebuffer protocol over one TCP connection
 * that the constructor opens. The handshake must run in order: readVersionMsg, writeVersionMsg,
 * readAuthScheme, writeClientInit, then readServerInit. After that, callers read a message type
 * and the matching body. Read methods store what they parse in public fields rather than returning
 * it, so each value must be used before the next read overwrites it. All multi-byte numbers are
 * big-endian in both directions.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;

namespace ActiveViewerProxy
{
    public class RFBProto
    {
        public string host;
        public int port;

        /// <summary>
        /// Reader and writer wrap the same NetworkStream, so closing either one closes the
        /// connection.
        /// </summary>
        public BinaryReader reader;

        public BinaryWriter writer;
        /// <summary>
        /// Becomes true only once readServerInit has finished the handshake.
        /// </summary>
        public bool inNormalProtocol = false;

        public int serverMajor, serverMinor;
        public string desktopName;
        public int framebufferWidth, framebufferHeight;

        // Vars for SetPixelFormat
        public int bitsPerPixel, depth;
        public bool bigEndian, trueColour;
        public int redMax, greenMax, blueMax, redShift, greenShift, blueShift;

        /// <summary>
        /// Holds the values parsed by the most recent readFramebufferUpdate,
        /// readFramebufferUpdateRectHdr and readCopyRect calls.
        /// </summary>
        public int updateNRects;
        public int updateRectX, updateRectY, updateRectW, updateRectH, updateRectEncoding;
        public int copyRectSrcX, copyRectSrcY;

        /// <summary>
        /// Exactly 12 bytes, which is also how many bytes readVersionMsg reads from the server.
        /// </summary>
        public const String versionMsg = "RFB 003.003\n";

        public const int ConnFailed = 0;
        public const int NoAuth = 1;
        public const int VncAuth = 2;
        public const int VncAuthOK = 0;
        public const int VncAuthFailed = 1;
        public const int VncAuthTooMany = 2;

        public const int FramebufferUpdate = 0;
        public const int SetColourMapEntries = 1;
        public const int Bell = 2;
        public const int ServerCutText = 3;

        public const int SetPixelFormat = 0;
        public const int FixColourMapEntries = 1;
        public const int SetEncodings = 2;
        public const int FramebufferUpdateRequest = 3;
        public const int KeyEvent = 4;
        public const int PointerEvent = 5;
        public const int ClientCutText = 6;

        public const int EncodingRaw = 0;
        public const int EncodingCopyRect = 1;
        public const int EncodingRRE = 2;
        public const int EncodingCoRRE = 4;
        public const int EncodingHextile = 5;
        public const int HextileRaw = 1;
        public const int HextileBackgroundSpecified = 2;
        public const int HextileForegroundSpecified = 4;
        public const int HextileAnySubrects = 8;
        public const int HextileSubrectsColoured = 16;

        /// <summary>
        /// Holds the button mask built by the last writePointerEvent call.
        /// </summary>
        public int pointerMask = 0;

        /// <summary>
        /// Scratch buffer shared by writePointerEvent and writeKeyEvent; eventBufLen is reset by
        /// each call, so the two must not run at once on one instance.
        /// </summary>
        public byte[] eventBuf;

        public int eventBufLen;

        private void initBlock()
        {

            eventBuf = new Byte[72];
        }


        /// <summary>
        /// Connects at construction, so a failed connection throws from the constructor and no
        /// instance is created.
        /// </summary>
        public RFBProto(String host, int port)
        {
            initBlock();
            this.host = host;
            this.port = port;

            TcpClient s = new TcpClient();
            s.Connect(host, port);
            NetworkStream n = s.GetStream();
            reader = new BinaryReader(n);
            writer = new BinaryWriter(n);
        }

        /// <summary>
        /// Exceptions while closing are swallowed, so closing an already-closed connection is
        /// harmless.
        /// </summary>
        public virtual void closeStreams()
        {
            try
            {
                reader.Close();
                writer.Close();
            }
            catch (Exception e)
            {
            }
        }

        public virtual void close()
        {
            try
            {
                closeStreams();
            }
            catch (Exception e)
            {
            }
        }

        //
        // Read server's protocol version message
        //

        public virtual void readVersionMsg()
        {
            // Parses three-digit fields from fixed offsets; for "RFB 003.003\n", bytes 4 to 6 give
            // 3 and bytes 8 to 10 give 3.
            byte[] b = new byte[versionMsg.Length];

            ReadBlocking(b, 0, b.Length);

            string s = new string(SupportClass.ToCharArray(b));
            if (!s.StartsWith("RFB "))
            {
                throw new System.IO.IOException("Host " + host + " port " + port + " is not an RFB server");
            }
            serverMajor = ((char)b[4] - '0') * 100 + ((char)b[5] - '0') * 10 + ((char)b[6] - '0');
            serverMinor = ((char)b[8] - '0') * 100 + ((char)b[9] - '0') * 10 + ((char)b[10] - '0');
        }

        public virtual void writeVersionMsg()
        {
            writer.Write(Encoding.ASCII.GetBytes(versionMsg));
        }

        /// <summary>
        /// Reads the 32-bit scheme the server chose. ConnFailed is followed by a length-prefixed
        /// reason, which is thrown as the exception message. NoAuth and VncAuth are returned for
        /// the caller to handle. Any other value throws.
        /// </summary>
        public virtual int readAuthScheme()
        {
            int authScheme = (int)ReadCard32();
            Console.WriteLine("Scheme: " + authScheme);

            int reasonLen;
            byte[] reason;
            switch (authScheme)
            {
                case ConnFailed:
                    reasonLen = (int)ReadCard32();
                    reason = new byte[reasonLen];
                    ReadBlocking(reason, 0, reasonLen);
                    throw new System.IO.IOException(new string(SupportClass.ToCharArray(reason)));
                case NoAuth:
                case VncAuth:
                   return authScheme;
                default:
                    throw new System.IO.IOException("Unknown authentication scheme " + authScheme);
            }
        }

        public virtual void writeClientInit()
        {
            // Sends the one-byte ClientInit with the shared flag at zero.
            writer.Write((Byte)(0));
            writer.Flush();
        }

        /// <summary>
        /// Parses ServerInit: width and height, then the 16-byte pixel format (four single bytes,
        /// three 16-bit maxima, three shifts, three padding bytes), then a 32-bit name length and
        /// the name.
        /// </summary>
        public virtual void readServerInit()
        {
            framebufferWidth = ReadCard16();
            framebufferHeight = ReadCard16();

            bitsPerPixel = ReadByte();
            depth = ReadByte();
            bigEndian = (ReadByte() != 0);
            trueColour = (ReadByte() != 0);

            redMax = ReadCard16();
            greenMax = ReadCard16();
            blueMax = ReadCard16();
            redShift = ReadByte();
            greenShift = ReadByte();
            blueShift = ReadByte();

            byte[] pad = new byte[3];

            ReadBlocking(pad, 0, pad.Length);

            int nameLength = (int)ReadCard32();
            System.Console.WriteLine("Name length is " + nameLength);
            byte[] name = new byte[nameLength];
            ReadBlocking(name, 0, name.Length);
            desktopName = new string(SupportClass.ToCharArray(name));
            System.Console.WriteLine("Desktop name : " + desktopName);
            inNormalProtocol = true;
        }

        public virtual int readServerMessageType()
        {
            return ReadByte();
        }

        /// <summary>
        /// Consumes the padding byte after the message type, then reads how many rectangle headers
        /// follow.
        /// </summary>
        public virtual void readFramebufferUpdate()
        {
            byte pad = (byte)ReadByte();

            updateNRects = ReadCard16();
        }

        public virtual void readFramebufferUpdateRectHdr()
        {
            updateRectX = ReadCard16();
            updateRectY = ReadCard16();
            updateRectW = ReadCard16();
            updateRectH = ReadCard16();
            // The 32-bit encoding is cast to int, so values with the top bit set become negative
            // numbers.
            updateRectEncoding = (int)ReadCard32();
        }

        public virtual void readCopyRect()
        {
            copyRectSrcX = ReadCard16();
            copyRectSrcY = ReadCard16();
        }

        /// <summary>
        /// Skips three padding bytes, then reads a 32-bit length and that many bytes of text, each
        /// byte becoming one char.
        /// </summary>
        public virtual System.String readServerCutText()
        {
            byte[] pad = new byte[3];
            ReadBlocking(pad, 0, pad.Length);
            int len = (int)ReadCard32();
            byte[] text = new byte[len];
            ReadBlocking(text, 0, text.Length);
            return new string(SupportClass.ToCharArray(text));
        }

        /// <summary>
        /// Sends a 10-byte request; each coordinate keeps only its low 16 bits, so x = 300 becomes
        /// bytes 1 and 44.
        /// </summary>
        public virtual void writeFramebufferUpdateRequest(int x, int y, int w, int h, bool incremental)
        {
            byte[] b = new byte[10];

            b[0] = (byte)FramebufferUpdateRequest;
            b[1] = (byte)(incremental ? 1 : 0);
            b[2] = (byte)(((x >> 8)) & 0xff);
            b[3] = (byte)((x) & 0xff);
            b[4] = (byte)(((y >> 8)) & 0xff);
            b[5] = (byte)((y) & 0xff);
            b[6] = (byte)(((w >> 8)) & 0xff);
            b[7] = (byte)((w) & 0xff);
            b[8] = (byte)(((h >> 8)) & 0xff);
            b[9] = (byte)((h) & 0xff);

            writer.Write(b);
            writer.Flush();
        }

        /// <summary>
        /// Builds the 20-byte SetPixelFormat message; bytes 1 to 3 and 17 to 19 stay zero as
        /// padding because a new array starts zeroed.
        /// </summary>
        public virtual void writeSetPixelFormat(int bitsPerPixel, int depth, bool bigEndian, bool trueColour, int redMax, int greenMax, int blueMax, int redShift, int greenShift, int blueShift)
        {
            byte[] b = new byte[20];
            b[0] = (byte)(SetPixelFormat);
            b[4] = (byte)(bitsPerPixel);
            b[5] = (byte)(depth);
            b[6] = (byte)(bigEndian ? 1 : 0);
            b[7] = (byte)(trueColour ? 1 : 0);
            b[8] = (byte)(((redMax >> 8)) & 0xff);
            b[9] = (byte)((redMax) & 0xff);
            b[10] = (byte)(((greenMax >> 8)) & 0xff);
            b[11] = (byte)((greenMax) & 0xff);
            b[12] = (byte)(((blueMax >> 8)) & 0xff);
            b[13] = (byte)((blueMax) & 0xff);
            b[14] = (byte)(redShift);
            b[15] = (byte)(greenShift);
            b[16] = (byte)(blueShift);

            writer.Write(b);
        }

        /// <summary>
        /// Sends a 4-byte header (type, padding, 16-bit count) followed by 4 big-endian bytes per
        /// encoding. For len = 3 the message is 16 bytes, and len must not exceed encs.Length.
        /// </summary>
        public virtual void writeSetEncodings(int[] encs, int len)
        {
            byte[] b = new byte[4 + 4 * len];

            b[0] = (byte)(SetEncodings);
            b[2] = (byte)(((len >> 8)) & 0xff);
            b[3] = (byte)((len) & 0xff);

            for (int i = 0; i < len; i++)
            {
                b[4 + 4 * i] = (byte)((encs[i] >> 24 & 0xff));
                b[5 + 4 * i] = (byte)((encs[i] >> 16 & 0xff));
                b[6 + 4 * i] = (byte)((encs[i] >> 8 & 0xff));
                b[7 + 4 * i] = (byte)((encs[i] & 0xff));
            }

            writer.Write(b);
        }

        public virtual void writePointerEvent(int x, int y, int whichButton)
        {
            // Turns a button number into a one-bit mask: 1 gives 1 and 3 gives 4. Button 0 wraps
            // to bit 31, which the byte cast drops, so the mask sent is 0 and no button is
            // pressed.
            pointerMask = 1 << ((whichButton - 1) & 31);

            eventBufLen = 0;
            // Negative coordinates are clamped to 0 because the wire fields are unsigned.
            if (x < 0) x = 0;
            if (y < 0) y = 0;
            eventBuf[eventBufLen++] = (byte)(PointerEvent);
            eventBuf[eventBufLen++] = (byte)(pointerMask);
            eventBuf[eventBufLen++] = (byte)(((x >> 8) & 0xff));
            eventBuf[eventBufLen++] = (byte)(((x) & 0xff));
            eventBuf[eventBufLen++] = (byte)(((y >> 8) & 0xff));
            eventBuf[eventBufLen++] = (byte)(((y) & 0xff));
            writer.Write(eventBuf, 0, eventBufLen);
        }

        /// <summary>
        /// Sends the 8-byte KeyEvent: type, down flag, two padding bytes, then the 32-bit keysym.
        /// </summary>
        public virtual void writeKeyEvent(int keysym, bool down)
        {
            eventBufLen = 0;
            eventBuf[eventBufLen++] = (byte)(KeyEvent);
            eventBuf[eventBufLen++] = (byte)(down ? 1 : 0);
            eventBuf[eventBufLen++] = (byte)(0);
            eventBuf[eventBufLen++] = (byte)(0);
            eventBuf[eventBufLen++] = (byte)(((keysym >> 24) & 0xff));
            eventBuf[eventBufLen++] = (byte)(((keysym >> 16) & 0xff));
            eventBuf[eventBufLen++] = (byte)(((keysym >> 8) & 0xff));
            eventBuf[eventBufLen++] = (byte)(((keysym) & 0xff));
            writer.Write(eventBuf, 0, eventBufLen);
        }

        /// <summary>
        /// BinaryReader.ReadByte throws EndOfStreamException when the server closes, and every read
        /// helper relies on this.
        /// </summary>
        public int ReadByte()
        {
            return reader.ReadByte();
        }

        public ushort ReadCard16()
        {
            // C# evaluates operands left to right, so the first byte read is the high byte: 0x01
            // then 0x2C gives 300.
            return (ushort)((ReadByte() << 8) + ReadByte());
        }

        public uint ReadCard32()
        {
            // The shifted int can go negative when the first byte is 0x80 or more, but the uint
            // cast keeps the bit pattern: FF FF FF 21 gives 0xFFFFFF21.
            return (uint)((ReadByte() << 24) + (ReadByte() << 16) + (ReadByte() << 8) + ReadByte());
        }

        public string ReadString(uint length)
        {
            Byte[] bytes = new byte[length];
            ReadBlocking(bytes, 0, bytes.Length);
            return System.Text.Encoding.ASCII.GetString(bytes);
        }

        /// <summary>
        /// Reads one byte at a time until size bytes arrive, so it either fills the range or throws
        /// and always returns size.
        /// </summary>
        public int ReadBlocking(byte[] buffer, int offset, int size)
        {
            for (int i = 0; i < size; i++)
            {
                buffer[offset + i] = (byte)ReadByte();
            }
            return size;
        }

    }
}
