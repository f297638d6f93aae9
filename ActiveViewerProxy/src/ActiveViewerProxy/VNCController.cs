/*
 * Drives an RFB client session through an RFBProto connection and paints received pixels into a
 * 176×208 bitmap. connect needs its steps in order: connectAndAuthenticate opens the connection
 * and answers the server's authentication scheme, doProtocolInitialisation exchanges init messages
 * and sets encodings, doInit requests an 8-bit pixel format and creates the bitmap, and then a
 * background thread runs processNormalProtocol. writeUpdateRequest stores the requested region,
 * and drawRawRect subtracts its origin so that pixels land relative to it. disconnect clears
 * isRunning, waits a second, and then aborts the thread and closes the connection.
 */
namespace ActiveViewerProxy
{
	using System;
	using System.IO;
	using System.Collections;
	using System.Drawing;
	using System.Drawing.Imaging;
	
	/// <summary> 
	/// Controller class.  
	/// </summary>
	public partial class VNCController
	{
		
		public virtual string Host
		{
			get
			{
				return host;
			}
			
			set
			{	
                host = value;
			}
			
		}
		
		public virtual int Port
		{
			get
			{
				return port;
			}
			
			set
			{	
                port = value;
			}
			
		}
		
		
		
		public virtual string Password
		{
			set
			{	
                password = value;
			}
			
		}
		public Bitmap bmp;
		public Graphics graphics;
		public Brush brush = null;
		
		private Form1 parent = null;

        internal int updateX = 0;
		internal int updateY = 0;
		internal int updateWidth = 176;
		internal int updateHeight = 208;
		internal bool incremental = false;
		internal bool pendingUpdate = false;
		public ArrayList rectangleQueue = new ArrayList();
        private System.Threading.Thread processThread = null;
		public bool isRunning = true;
		
		private System.String host = null;
		private System.String password = null;
		private int port = - 1;
		public RFBProto rfb = null;
		
		public VNCController(Form1 parent)
		{
			this.parent = parent;
			brush = new System.Drawing.SolidBrush(System.Drawing.Color.Red);
		}
		
		public virtual void  doInit()
		{
			// The values 7, 7, 3 and 0, 3, 6 match the masks and shifts that toRGB uses to unpack
			// each pixel byte.
			rfb.writeSetPixelFormat(8, 8, false, true, 7, 7, 3, 0, 3, 6);
			bmp = new Bitmap(176, 208, PixelFormat.Format24bppRgb);
			graphics = Graphics.FromImage(bmp);
		}
		
		public void  setColor(int[] rgb)
		{
			System.Drawing.Color c = System.Drawing.Color.FromArgb(rgb[0], rgb[1], rgb[2]);
			brush = new System.Drawing.SolidBrush(c);
		}
		
		/// <summary>
		/// Reads one byte per pixel, row by row, so exactly w*h bytes are taken from the stream,
		/// and each pixel is offset by the origin of the last update request.
		/// </summary>
		public virtual void  drawRawRect(int x, int y, int w, int h)
		{
			for (int j = y; j < (y + h); j++)
			{
				for (int i = x; i < (x + w); i++)
				{
					int bgr = rfb.ReadByte();
					setColor(toRGB(bgr));
					graphics.FillRectangle(brush, i - updateX, j - updateY, 1, 1);
					graphics.Flush();
				}
			}
		}
		
		/// <summary>
		/// Scales each field to 0–255; for example, 157 (binary 10011101) gives red 5*255/7=182,
		/// green 3*255/7=109 and blue 2*255/3=170.
		/// </summary>
		public virtual int[] toRGB(int color)
		{
			int[] ret = new int[3];
			int red = ((color & 0x000007) * 255) / 7;
			int green = (((color >> 3) & 0x000007) * 255) / 7;
			int blue = (((color >> 6) & 0x000003) * 255) / 3;
			ret[0] = red;
			ret[1] = green;
			ret[2] = blue;
			return ret;
		}
		
		
		
		public void  writeUpdateRequest(int x, int y, int width, int height, bool forceIncremental)
		{
			updateX = x;
			updateY = y;
			updateWidth = width;
			updateHeight = height;
			// When forceIncremental is true, incremental is cleared so that a full,
			// non-incremental update is requested; otherwise the stored flag is sent unchanged.
			if (forceIncremental)
			{
				incremental = false;
			}
			try
			{
				rfb.writeFramebufferUpdateRequest(updateX, updateY, updateWidth, updateHeight, incremental);
			}
			catch (System.IO.IOException)
			{
			}
		}
		
		public void  connect()
		{
			this.connectAndAuthenticate();
			this.doProtocolInitialisation();
			this.doInit();
			processThread = new System.Threading.Thread(new System.Threading.ThreadStart(this.processNormalProtocol));
            processThread.IsBackground = true;
			processThread.Start();
		}
		
		public void  disconnect()
		{
			// Clearing isRunning before the one-second sleep gives code that watches the flag time
			// to stop before the thread is aborted.
			isRunning = false;
			System.Threading.Thread.Sleep(1000);
			if (processThread != null && processThread.IsAlive)
			{
				processThread.Abort();
			}
			rfb.close();
		}
		
		
		public virtual void  connectAndAuthenticate()
		{
			System.Console.WriteLine("Connecting ...");
			// When rfb already exists, the whole handshake is skipped, and the existing connection
			// is reused without authenticating again.
			if (rfb == null)
			{
				rfb = new RFBProto(host, port);
			}
			else
			{
				return ;
			}
			System.Console.WriteLine("Reading supported version...");
			rfb.readVersionMsg();
			System.Console.WriteLine("ServerMajor: " + rfb.serverMajor + " ServerMinor:" + rfb.serverMinor);
			System.Console.WriteLine("Writing own supported version ...");
			rfb.writeVersionMsg();
			System.Console.WriteLine("Reading authentication scheme ...");
			int authScheme = rfb.readAuthScheme();
			switch (authScheme)
			{
				
				case RFBProto.NoAuth: 
					System.Console.WriteLine("No authentication needed");
					break;
				
				case RFBProto.VncAuth: 
					System.Console.WriteLine("Password authentication");
					byte[] challenge = new byte[16];
					rfb.ReadBlocking(challenge, 0, 16);
					
					// do not allow a Password longer than 8 Chars
					String src = password;
					if (src.Length > 8)
					{
						src = src.Substring(0, 8);
					}
					
					// The DES key is the password's ASCII bytes padded with zeros to eight; for
					// example, "abc" gives a, b and c followed by five zero bytes.
					byte[] mykey = new byte[8];
					
					byte[] bSrc = System.Text.Encoding.ASCII.GetBytes(src);
					
					for (int i = 0; i < src.Length; i++)
					{
						mykey[i] = bSrc[i];
					}
					for (int i = src.Length; i < 8; i++)
					{
						mykey[i] = 0;
					}
					
					// Both 8-byte halves of the 16-byte challenge are encrypted in place with the
					// same key, and the result is sent back as the response.
					DesCipher des = new DesCipher(mykey);
					des.encrypt(challenge, 0, challenge, 0);
					des.encrypt(challenge, 8, challenge, 8);
					rfb.writer.Write(challenge);
					int authResult = (int) rfb.ReadCard32();
					// Only VncAuthOK lets the handshake continue; every other result throws an
					// IOException, which leaves connect before doInit runs or the thread starts.
					switch (authResult)
					{
						
						case RFBProto.VncAuthOK: 
							System.Console.WriteLine("Auth ok");
							break;
						
						case RFBProto.VncAuthFailed: 
							throw new System.IO.IOException("Auth failed");
						
						
						case RFBProto.VncAuthTooMany: 
							throw new System.IO.IOException("Auth failed - 2 many tries");
						
						
						default: 
							throw new System.IO.IOException("Unknown auth result " + authResult);
						
					}
					break;
				
				
				// Any other scheme value passes through with no authentication step.
				default: 
					break;
				
			}
		}
		
		
		public virtual void  doProtocolInitialisation()
		{
			System.Console.WriteLine("Writing client init...");
			rfb.writeClientInit();
			
			// Flushing sends the client init before the blocking read of the server init.
			rfb.writer.Flush();
			System.Console.WriteLine("Reading server init ...");
			rfb.readServerInit();
			setEncodings();
			rfb.writer.Flush();
		}
		
		public virtual void  setEncodings()
		{
			// n counts the filled entries, so only the first two of the ten slots are sent, with
			// Hextile listed ahead of Raw.
			int[] encs = new int[10];
			
			int n = 0;
			encs[n++] = RFBProto.EncodingHextile;
			
			encs[n++] = RFBProto.EncodingRaw;
			try
			{
				// Hextile then Raw are sent only in normal protocol; errors are logged, not
				// thrown.
				if (rfb != null && rfb.inNormalProtocol)
				{
					rfb.writeSetEncodings(encs, n);
				}
			}
			catch (System.Exception e)
			{
				SupportClass.WriteStackTrace(e, Console.Error);
			}
		}
	}
}
public interface IThreadRunnable
{
	void  Run();
}
