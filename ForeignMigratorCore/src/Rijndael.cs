/*
 * Implements the Rijndael block cipher with table lookups and uses it to encrypt bytes or strings
 * under a password. The constructor fills shared static tables: log and antilog, the S-boxes, the
 * round constants and the round tables. generateKey turns the password into a 256-bit key, and
 * gkey expands that key into the instance's fkey and rkey schedules before encrypt and decrypt
 * transform blocks in place. Encrypt adds a 4-byte little-endian length header, zero-pads the data
 * to 32-byte blocks and encrypts each block; Decrypt reverses this and uses the header to drop the
 * padding. Hex and UTF-16 helpers move results to and from text.
 */
using System;
using System.Text;

namespace ForeignMigratorCore
{
  public partial class Rijndael    
  {
    /// <summary>
    /// Nk and Nb are the key and block lengths in 32-bit words, and Nr is the round count; gkey
    /// sets all three.
    /// </summary>
    private int Nk,Nb,Nr;
    /// <summary>
    /// Three bytes per column for up to 8 columns, holding the forward and reverse shifted column
    /// indexes that gkey computes.
    /// </summary>
    private byte[] fi=new byte[24];
    private byte[] ri=new byte[24];

	private static byte[] InCo=new byte[]{0xB,0xD,0x9,0xE};
    private static byte[] fbsub=new byte[256];
    private static byte[] rbsub=new byte[256];
    private static byte[] ptab=new byte[256];
    private static byte[] ltab=new byte[256];
    private static uint[] ftable=new uint[256];
    private static uint[] rtable=new uint[256];
    private static uint[] rco=new uint[30];
    private uint[]  fkey=new uint[120]; /* Nb(Nr+1) */
    private uint[]  rkey=new uint[120]; /* Nb(Nr+1) */

	/// <summary>
	/// The digits are upper case, so ToHexString output can be read back by HexCharToByte.
	/// </summary>
	private static char[] hexDigits = {
		'0', '1', '2', '3', '4', '5', '6', '7',
		'8', '9', 'A', 'B', 'C', 'D', 'E', 'F'};

    /// <summary>
    /// Rotates a byte left by one bit; for example 0x80 becomes 0x01.
    /// </summary>
    private static byte ROTL(byte x)
    {
      return (byte)(((x)>>7)|((x)<<1)); 
    }

    private static uint ROTL8(uint x)
    {
      return ((x)<<8)|((x)>>24); 
    }

    private static uint ROTL16(uint x)
    {
      return ((x)<<16)|((x)>>16); 
    }

    private static uint ROTL24(uint x)
    {
      return ((x)<<24)|((x)>>8); 
    }
    /// <summary>
    /// Packs little-endian, with byte 0 lowest, so {1,2,3,4} becomes 0x04030201; unpack is the
    /// inverse.
    /// </summary>
    private static uint pack(byte[] b)
    {  /* pack bytes into a 32-bit Word */
      return ((uint)b[3]<<24)|((uint)b[2]<<16)|((uint)b[1]<<8)|(uint)b[0];
    }

    private static uint packAt(byte[] b,int i)
    {  /* pack bytes into a 32-bit Word */
	  int p = i;
      return ((uint)b[p+3]<<24)|((uint)b[p+2]<<16)|((uint)b[p+1]<<8)|(uint)b[p];
    }

    private static void unpack(uint a,byte[] b)
    {  /* unpack bytes from a word */
      b[0]=(byte)a;
      b[1]=(byte)(a>>8);
      b[2]=(byte)(a>>16);
      b[3]=(byte)(a>>24);
    }

    private static void unpackAt(uint a,byte[] b,int i)
    {  /* unpack bytes from a word */
	  int p = i;
      b[p]=(byte)a;
      b[1+p]=(byte)(a>>8);
      b[2+p]=(byte)(a>>16);
      b[3+p]=(byte)(a>>24);
    }

    /// <summary>
    /// Multiplies by x in GF(2^8) by shifting left and, when the top bit falls off, folding it back
    /// in with 0x1B.
    /// </summary>
    private static byte xtime(byte a)
    {
      byte b;

      if ((a&0x80)!=0) b=0x1B;
      else b=0;
      a<<=1;
      a^=b;
      return a;
    }
    
    /// <summary>
    /// Depends on the log and antilog tables from gentables. Zero has no logarithm, so the explicit
    /// branch handles it.
    /// </summary>
    private static byte bmul(byte x,byte y) 
    {  /* x.y= AntiLog(Log(x) + Log(y)) */

      if (x!=0 && y!=0) return ptab[(ltab[x]+ltab[y])%255];
      else 
        return 0;
    }

    private static uint SubByte(uint       a)
    {
      byte[] b=new byte[4];

      unpack(a,b);
      b[0]=fbsub[b[0]];
      b[1]=fbsub[b[1]];
      b[2]=fbsub[b[2]];
      b[3]=fbsub[b[3]];
      return pack(b);
    } 

    private static byte product(uint x,uint y)
    {  /* dot product of two 4-byte arrays */
      byte[] xb=new byte[4];
      byte[] yb=new byte[4];

      unpack(x,xb);
      unpack(y,yb);
      return (byte)(bmul(xb[0],yb[0])^bmul(xb[1],yb[1])^bmul(xb[2],yb[2])^bmul(xb[3],yb[3]));
    }

    /// <summary>
    /// Each output byte is the GF dot product of x with the InCo coefficients, and the coefficient
    /// word is rotated by one byte between the four products.
    /// </summary>
    private static uint InvMixCol(uint x)
    {  /* matrix Multiply of a 4 byte word by inCo */
       /* Input = x[0]|x[1]|x[2]|x[3] */
       /* Output= x[2]|x[1]|x[0]|x[3] */
      uint y,m;
      byte[] b=new byte[4];

      m=pack(InCo);
      b[3]=product(m,x);
      m=ROTL24(m);
      b[2]=product(m,x);
      m=ROTL24(m);
      b[1]=product(m,x);
      m=ROTL24(m);
      b[0]=product(m,x);
      y=pack(b);
      return y;
    }

    /// <summary>
    /// Finds the inverse as ptab at 255 minus the log of x, then applies the affine step by XORing
    /// four one-bit rotations and 0x63. x must not be 0.
    /// </summary>
    private byte ByteSub(byte x)
    {
      byte y=ptab[255-ltab[x]];  /* multiplicative inverse */
      x=y; x=ROTL(x);
      y^=x; x=ROTL(x);
      y^=x; x=ROTL(x);
      y^=x; x=ROTL(x);
      y^=x; y^=0x63;
      return y;
    }

    /// <summary>
    /// Each constructor call rewrites these static tables, always with the same values.
    /// </summary>
    private void gentables()
    {  /* generate tables */
      int i;
      byte y;
      byte[]b=new byte[4];

      ltab[0]=0;
      ptab[0]=1; ltab[1]=0; ptab[1]=3; ltab[3]=1;
      for (i=2;i<256;i++) 
      {
        // Computing a ^ xtime(a) multiplies by 3, so ptab[i] is 3 to the power i and ltab inverts
        // that.
        ptab[i]=(byte)(ptab[i-1]^xtime(ptab[i-1]));
        ltab[ptab[i]]=(byte)i;
      }
      /* calculate S-Box and inverse S-Box */
      fbsub[0]=0x63; rbsub[0x63]=0;
      // Zero has no inverse, so its S-box entries are set before this loop, which starts at 1.
      for (i=1;i<256;i++)
      {
        y=ByteSub((byte)i);
        fbsub[i]=y; 
        rbsub[y]=(byte)i;
      }
      /* generate round constants */
      y=1;
      // Each round constant is the previous one times x, starting from 1.
      for (i=0;i<30;i++)
      {
        rco[i]=((uint)y);
        y=xtime(y);
      }

      /* calculate forward and reverse tables */
      for (i=0;i<256;i++)
      {
        y=fbsub[i];
        // Each ftable entry packs the S-box output s as the bytes 2s, s, s, 3s; rtable packs the
        // inverse S-box output times each InCo coefficient.
        b[3]=(byte)(y^xtime(y)); 
        b[2]=y;
        b[1]=y;
        b[0]=xtime(y);
        ftable[i]=pack(b);

        y=rbsub[i];
        b[3]=bmul(InCo[0],y); 
        b[2]=bmul(InCo[1],y);
        b[1]=bmul(InCo[2],y);
        b[0]=bmul(InCo[3],y);
        rtable[i]=pack(b);
      }
    }

    /// <summary>
    /// Writes Nb*(Nr+1) round-key words. For example, nb=nk=8 gives Nr=14 and N=120, which fills
    /// both 120-word arrays exactly.
    /// </summary>
    private void gkey(int nb,int nk,byte[] key)
    {  /* blocksize=32*nb bits. Key=32*nk bits */
       /* currently nb,bk = 4, 6 or 8          */
       /* key comes as 4*Nk bytes              */
       /* Key Scheduler. Create expanded encryption key */
      int i,j,k,m,N,C1,C2,C3;
      uint[] W=new uint[8];
        
      Nb=nb;
      Nk=nk;
             
      /* Nr is number of rounds */
      if (Nb>=Nk) Nr=6+Nb;
      else Nr=6+Nk;
      
      // The shift offsets are 1, 2, 3, except for 8-word blocks, which use 1, 3, 4.
      C1=1;
      if (Nb<8) {C2=2; C3=3;}
      else      {C2=3; C3=4;}
                
      /* pre-calculate forward and reverse increments */
      for (m=j=0;j<nb;j++,m+=3)
      {
        // For column j, fi stores (j+C) mod nb and ri stores (j-C) mod nb; adding nb before
        // subtracting keeps the value non-negative.
        fi[m]=(byte)((j+C1)%nb);
        fi[m+1]=(byte)((j+C2)%nb);
        fi[m+2]=(byte)((j+C3)%nb);
        ri[m]=(byte)((nb+j-C1)%nb);
        ri[m+1]=(byte)((nb+j-C2)%nb);
        ri[m+2]=(byte)((nb+j-C3)%nb);
      }
      
      N=Nb*(Nr+1);
      // Reads 4 key bytes per word, little-endian, so key must hold at least 4*Nk bytes.
      for (i=j=0;i<Nk;i++,j+=4)
      {
        W[i]=packAt(key,j);          
      }
      for (i=0;i<Nk;i++)
        fkey[i]=W[i];
                      
      j=Nk;
      k=0;
      while (j<N)
      {
		// Each group of Nk words starts from the rotated, substituted previous word XOR the next
		// round constant. The inner loops stop at N, so a partial last group does not overrun the
		// array.
		fkey[j]=fkey[j-Nk] ^ SubByte (ROTL24 (fkey[j-1])) ^ rco[k];
        if (Nk<=6)
        {
          for (i=1;i<Nk && (i+j)<N;i++)
            fkey[i+j]=fkey[i+j-Nk]^fkey[i+j-1];
        }
        else
        {
          // For keys longer than six words, the fifth word of each group also goes through the
          // S-box.
          for (i=1;i<4 && (i+j)<N;i++)
            fkey[i+j]=fkey[i+j-Nk]^fkey[i+j-1];
          if ((j+4)<N) 
            fkey[j+4]=fkey[j+4-Nk]^SubByte(fkey[j+3]);
          for (i=5;i<Nk && (i+j)<N;i++)
            fkey[i+j]=fkey[i+j-Nk]^fkey[i+j-1];
        }
        j+=Nk; k++;
      }
    
      /* now for the expanded decrypt key in reverse order */
      for (j=0;j<Nb;j++)
        rkey[j+N-Nb]=fkey[j];
      // rkey holds the round keys in reverse order: the last and first round keys are copied
      // unchanged, and every key in between passes through InvMixCol.
      for (i=Nb;i<N-Nb;i+=Nb)
      {
        k=N-Nb-i;
        for (j=0;j<Nb;j++)
          rkey[k+j]=InvMixCol(fkey[i+j]);
      }
      for (j=N-Nb;j<N;j++)
        rkey[j-N+Nb]=fkey[j];
    }

    /// <summary>
    /// For every block and key size of 4, 6 and 8 words, uses a fixed key and counting plaintext
    /// and prints the plain, encrypted and decrypted bytes in hex.
    /// </summary>
    public void test()
    {  /* Rijndael Algorithm Tests */
      int i,j,nb,nk;
      byte[] key=new byte[32]; 
      byte[] plain=new byte[32];

      for (i=0;i<32;i++) key[i]=0;
      key[0]=1;
      for (i=0;i<32;i++) plain[i]=(byte)i;

      for (nb=4;nb<=8;nb+=2)
      {
        for (nk=4;nk<=8;nk+=2)
        {
			StringBuilder resultStr = new StringBuilder();
			for (i=0;i<32;i++) key[i]=0;
			key[0]=1;
			for (i=0;i<32;i++) plain[i]=(byte)i;

			gkey(nb,nk,key);

			resultStr.Append("Plain= ");
			for (i=0;i<nb*4;i++)
			  resultStr.AppendFormat("{0:x}",plain[i]);
			resultStr.Append("\n");
			encrypt(plain,0);
			resultStr.Append("Encrypt= ");
			for (i=0;i<nb*4;i++)
				resultStr.AppendFormat("{0:x}",plain[i]);
			resultStr.Append("\n");
			decrypt(plain,0);
			resultStr.Append("Decrypt= ");
			for (i=0;i<nb*4;i++)
				resultStr.AppendFormat("{0:x}",plain[i]);
			resultStr.Append("\n");
			Console.WriteLine (resultStr.ToString());
		}
      }
    }

    public Rijndael()
    {
      gentables();  // generate tables algorithm
    }

   	/// <summary>
   	/// Takes the UTF-16 bytes of the password, keeps the first 32 and zero-fills the rest, so only
   	/// the first 16 characters count. The gkey call, which sets the instance's schedules, is the
   	/// effect callers rely on.
   	/// </summary>
   	private byte[] generateKey(string sPassword)
    {
      int i,len=sPassword.Length;      
      byte[] pass=new byte[32];
      byte[] block=new byte[32];

      UnicodeEncoding encoding = new UnicodeEncoding();      
      pass = encoding.GetBytes(sPassword);
      for (i=0;i<32;i++)
      {
        if (pass.Length>i)
			block[i]=(byte)pass[i];
        else
			block[i]=0;
      }
      gkey(8,8,block);
      return block;
    }

    public int keySize
    {
      get { return 0; } 
	  set { }
    }

    /// <summary>
    /// Encodes the string as UTF-16 little-endian; after Decrypt, ByteToString turns the bytes back
    /// into a string.
    /// </summary>
    public byte[] Encrypt(string sData, 
        string sPassword)
    {
      UnicodeEncoding encoding = new UnicodeEncoding();      
      byte[] baData=encoding.GetBytes(sData);            
      return Encrypt(baData, sPassword);
    }

	/// <summary>
	/// Converts a string of bytes to its hex representation
	/// </summary>
	/// <param name="bytes">Character buffer to convert to hex</param>
	/// <returns>String of Hex characters representing the buffer</returns>
	public static string ToHexString(byte[] bytes)
	{
		// Writes two characters per byte, high nibble first; for example 0x3C becomes "3C".
		char[] chars = new char[bytes.Length * 2];
		for (int i = 0; i < bytes.Length; i++) 
		{
			int b = bytes[i];
			chars[i*2] = hexDigits[b >> 4];
			chars[i*2 + 1] = hexDigits[b & 0xF];
		}
		return new string(chars);
	}

		/// <summary>
		/// Any character other than 0-9 and A-F, including lower-case a-f, yields 0.
		/// </summary>
		public static byte HexCharToByte(char hexChar)
		{
			byte ret = 0;
			switch (hexChar)
			{
				case '0': ret = 0; break;
				case '1': ret = 1; break;
				case '2': ret = 2; break;
				case '3': ret = 3; break;
				case '4': ret = 4; break;
				case '5': ret = 5; break;
				case '6': ret = 6; break;
				case '7': ret = 7; break;
				case '8': ret = 8; break;
				case '9': ret = 9; break;
				case 'A': ret = 10; break;
				case 'B': ret = 11; break;
				case 'C': ret = 12; break;
				case 'D': ret = 13; break;
				case 'E': ret = 14; break;
				case 'F': ret = 15; break;
			}
			return ret;
		}

		public static byte[] HexStringToByte(string hexString)
		{
			// Reads the string in character pairs; an odd trailing character is ignored.
			byte[] bytes = new byte[hexString.Length / 2];
			for (int i = 0; i < bytes.Length; i++)
			{
				byte b1 = (byte)(HexCharToByte(hexString[i * 2]) * 16);
				byte b2 = HexCharToByte(hexString[i * 2 + 1]);
				bytes[i] = (byte)(b1 + b2);
			}
			return bytes;
		}

    public static string ByteToString(byte[] bytes)
    {
      // Joins each little-endian byte pair into one UTF-16 char; an odd last byte is dropped.
      char[] chars = new char[bytes.Length/2];
      for (int i = 0; i < bytes.Length/2; i++)
      {
        chars[i] = (char)(bytes[i*2] | (bytes[i*2+1] << 8));
      }
      return new string(chars);
    }

    public byte[] Encrypt(byte[] baData, string sPassword)
    {
      // The key schedule is instance state, so each call rebuilds it from the password.
      generateKey(sPassword);
      int len = baData.Length;
      int sourceLen = len + 4;
      // For example, 10 data bytes plus the 4-byte header make 14, which rounds up to 32; 30 bytes
      // make 34, which rounds up to 64.
      if (sourceLen % 32 != 0)
      {
          sourceLen = sourceLen + 32 - sourceLen % 32;
      }

      byte[] bufBytes = new byte[sourceLen];
      // Stores the length little-endian. The top-byte mask is a long because its value does not
      // fit in an int.
      bufBytes[0] = (byte)(255 & baData.Length);
      bufBytes[1] = (byte)((65280 & baData.Length) >> 8);
      bufBytes[2] = (byte)((16711680 & baData.Length) >> 0x10);
      bufBytes[3] = (byte)((((long) 4278190080) & baData.Length) >> 0x18);

      Array.Copy(baData, 0, bufBytes, 4, baData.Length);

      for (int i = baData.Length + 4; i < bufBytes.Length; i++)
      {
          bufBytes[i] = 0;
      }

      for (int i = 0; i < bufBytes.Length / 32; i++)
      {
          encrypt(bufBytes, i * 32);
      }
    
      return bufBytes;
    }

    public byte[] Decrypt(byte[] encoded, string sPassword)
    {
      generateKey(sPassword);
      int nEncodedLen = encoded.Length;
      byte[] bufBytes = new byte[nEncodedLen];
      Array.Copy(encoded, 0, bufBytes, 0, bufBytes.Length);

      // Works on a copy, so encoded is left unchanged; any bytes past the last whole 32-byte block
      // stay as they are.
      for (int i = 0; i < nEncodedLen / 32; i++)
          decrypt(bufBytes, i * 32);

      // The length header can only be read after the first block has been decrypted.
      uint dataLength = bufBytes[0];
      dataLength |= ((uint) bufBytes[1]) << 8;
      dataLength |= ((uint) bufBytes[2]) << 0x10;
      dataLength |= ((uint) bufBytes[3]) << 0x18;
      byte[] dest = new byte[dataLength];
      Array.Copy(bufBytes, 4, dest, 0, (int) dataLength);

      return dest;
    }
  }

}
