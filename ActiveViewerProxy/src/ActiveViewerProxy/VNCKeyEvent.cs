/*
 * Holds one key press or release and packs it as a big-endian 16-bit keysym followed by a down
 * flag of 1 or 0.
 */
namespace ActiveViewerProxy
{
	
	public class VNCKeyEvent
	{
		public int keysym;
		public bool down;
		
		public VNCKeyEvent(int keysym, bool down)
		{
			this.keysym = keysym;
			this.down = down;
		}
		
		/* Convert into an array of byte */
		public byte[] toByteArray()
		{
			byte[] ret = new byte[3];
			ret[0] = (byte) (keysym / 256);
			ret[1] = (byte) (keysym % 256);
			ret[2] = ((byte) (down?1:0));
			return ret;
		}
	}
}
