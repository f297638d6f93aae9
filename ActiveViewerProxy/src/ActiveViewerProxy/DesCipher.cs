namespace ActiveViewerProxy
{
	using System.Security.Cryptography;
	
	/// <summary>
	/// DES as VNC password authentication uses it: each key byte goes in with its bits in
	/// mirrored order, and one 8-byte block is encrypted at a time.
	/// </summary>
	public class DesCipher
	{
		private ICryptoTransform encryptor;
		
		public DesCipher(byte[] key)
		{
			byte[] mirrored = new byte[8];
			for (int i = 0; i < 8; i++)
			{
				int b = key[i];
				int r = 0;
				for (int bit = 0; bit < 8; bit++)
				{
					r = (r << 1) | ((b >> bit) & 1);
				}
				mirrored[i] = (byte) r;
			}
			DES des = DES.Create();
			des.Mode = CipherMode.ECB;
			des.Padding = PaddingMode.None;
			encryptor = des.CreateEncryptor(mirrored, new byte[8]);
		}
		
		public void  encrypt(byte[] src, int srcOffset, byte[] dst, int dstOffset)
		{
			encryptor.TransformBlock(src, srcOffset, 8, dst, dstOffset);
		}
	}
}
