/*
 * Compresses and decompresses byte arrays through zlib, each call using its own ZStream and
 * caller-owned buffers. Each returns the number of bytes written, or -1 when any zlib step returns
 * an unexpected code.
 */
using ZStream = ComponentAce.Compression.Libs.zlib.ZStream;
using static ComponentAce.Compression.Libs.zlib.ZStream;
public class DataDeflate
{
   public DataDeflate()
   {
   }
   public static int Deflate(ref byte[] compr, int comprLen, ref byte[] uncompr, int uncomprLen)
   {
      int deflateOutLen = 0;
      ZStream stream = new ZStream();
      int err = stream.deflateInit(Z_BEST_SPEED);
      if (err != ZStream.Z_OK)
      {
         return -1;
      }
      stream.next_out = compr;
      stream.avail_out = comprLen;
      stream.next_in = uncompr;
      stream.avail_in = uncomprLen;
      err = stream.deflate(ZStream.Z_NO_FLUSH);
      if (err != ZStream.Z_OK)
      {
         return -1;
      }
      // All input must be consumed in this one pass; leftover input means compr ran out of room,
      // and the call fails rather than looping.
      if (stream.avail_in != 0)
      {
         return -1;
      }
      err = stream.deflate(ZStream.Z_FINISH);
      if (err != ZStream.Z_STREAM_END)
      {
         return -1;
      }
      // Bytes written equal capacity minus unused space: a comprLen of 256 with 56 bytes left
      // gives 200.
      deflateOutLen = comprLen - stream.avail_out;
      err = stream.deflateEnd();
      if (err != ZStream.Z_OK)
      {
         return -1;
      }
      return deflateOutLen;
   }
   public static int Inflate(byte[] compr, int comprLen, byte[] uncompr, int uncomprLen)
   {
      ZStream stream = new ZStream();
      stream.next_in = compr;
      stream.avail_in = comprLen;
      int err = stream.inflateInit();
      if (err != ZStream.Z_OK)
      {
         return -1;
      }
      // The loop repeats until zlib reports stream end; any code other than Z_OK returns -1.
      for (; ; )
      {
         stream.next_out = uncompr;
         // Available space shrinks by the output produced so far: a uncomprLen of 100 after 40
         // bytes leaves 60.
         stream.avail_out = uncomprLen - (int)stream.total_out;
         err = stream.inflate(ZStream.Z_NO_FLUSH);
         if (err == ZStream.Z_STREAM_END)
         {
            break;
         }
         if (err != ZStream.Z_OK)
         {
            return -1;
         }
      }
      err = stream.inflateEnd();
      if (err != ZStream.Z_OK)
      {
         return -1;
      }
      return (int)stream.total_out;
   }
}
