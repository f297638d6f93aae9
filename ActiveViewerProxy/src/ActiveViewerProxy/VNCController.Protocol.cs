namespace ActiveViewerProxy
{
	using System;
	using System.Drawing;
	
	/// <summary> 
	/// Controller class: the reader loop for server messages.  
	/// </summary>
	public partial class VNCController
	{
		/// <summary>
		/// Reads server messages while isRunning. Each rectangle of a FramebufferUpdate is drawn
		/// into bmp and queued in bitmap coordinates for SocketServer.
		/// </summary>
		public void  processNormalProtocol()
		{
			try
			{
				while (isRunning)
				{
					int msgType = rfb.readServerMessageType();
					switch (msgType)
					{
						
						case RFBProto.FramebufferUpdate: 
							rfb.readFramebufferUpdate();
							for (int i = 0; i < rfb.updateNRects; i++)
							{
								rfb.readFramebufferUpdateRectHdr();
								int rx = rfb.updateRectX;
								int ry = rfb.updateRectY;
								int rw = rfb.updateRectW;
								int rh = rfb.updateRectH;
								switch (rfb.updateRectEncoding)
								{
									
									case RFBProto.EncodingRaw: 
										drawRawRect(rx, ry, rw, rh);
										break;
									
									case RFBProto.EncodingHextile: 
										drawHextileRect(rx, ry, rw, rh);
										break;
									
									default: 
										throw new System.IO.IOException("Unknown RFB rectangle encoding " + rfb.updateRectEncoding);
									
								}
								rectangleQueue.Add(new Rectangle(rx - updateX, ry - updateY, rw, rh));
							}
							// Later requests only ask for what changed, unless the viewer forces a
							// full update.
							incremental = true;
							break;
						
						case RFBProto.Bell: 
							break;
						
						case RFBProto.ServerCutText: 
							rfb.readServerCutText();
							break;
						
						default: 
							throw new System.IO.IOException("Unknown RFB message type " + msgType);
						
					}
				}
			}
			catch (Exception e)
			{
				// Closing the connection in disconnect() ends a blocked read; only other failures
				// are reported.
				if (isRunning)
				{
					SupportClass.WriteStackTrace(e, Console.Error);
				}
			}
		}
		
		/// <summary>
		/// Hextile: 16x16 tiles, left to right and top to bottom, one byte per pixel.
		/// </summary>
		public virtual void  drawHextileRect(int x, int y, int w, int h)
		{
			int bg = 0;
			int fg = 0;
			for (int ty = y; ty < y + h; ty += 16)
			{
				int th = Math.Min(16, y + h - ty);
				for (int tx = x; tx < x + w; tx += 16)
				{
					int tw = Math.Min(16, x + w - tx);
					int subencoding = rfb.ReadByte();
					if ((subencoding & RFBProto.HextileRaw) != 0)
					{
						drawRawRect(tx, ty, tw, th);
						continue;
					}
					if ((subencoding & RFBProto.HextileBackgroundSpecified) != 0)
					{
						bg = rfb.ReadByte();
					}
					setColor(toRGB(bg));
					graphics.FillRectangle(brush, tx - updateX, ty - updateY, tw, th);
					if ((subencoding & RFBProto.HextileForegroundSpecified) != 0)
					{
						fg = rfb.ReadByte();
					}
					if ((subencoding & RFBProto.HextileAnySubrects) != 0)
					{
						int nSubrects = rfb.ReadByte();
						for (int i = 0; i < nSubrects; i++)
						{
							int color = fg;
							if ((subencoding & RFBProto.HextileSubrectsColoured) != 0)
							{
								color = rfb.ReadByte();
							}
							int xy = rfb.ReadByte();
							int wh = rfb.ReadByte();
							setColor(toRGB(color));
							graphics.FillRectangle(brush, tx + (xy >> 4) - updateX, ty + (xy & 15) - updateY, (wh >> 4) + 1, (wh & 15) + 1);
						}
					}
					graphics.Flush();
				}
			}
		}
	}
}
