/*
 * Holds one pointer position and button value, packed as big-endian 16-bit x and y and then the
 * button byte; for example, x=300 gives 1 and 44.
 */
namespace ActiveViewerProxy
{
	
	public class VNCPointerEvent
	{
		public int x;
		public int y;
		public int button;
		
		public VNCPointerEvent(int x, int y, int button)
		{
			this.x = x;
			this.y = y;
			this.button = button;
		}
		
		
		
		/* Convert into an array of byte */
		public byte[] toByteArray()
		{
			byte[] ret = new byte[5];
			ret[0] = (byte) (x / 256);
			ret[1] = (byte) (x % 256);
			ret[2] = (byte) (y / 256);
			ret[3] = (byte) (y % 256);
			ret[4] = (byte) button;
			return ret;
		}
	}
}
