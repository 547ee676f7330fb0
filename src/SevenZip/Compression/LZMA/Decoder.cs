// Stand-in for the LZMA SDK's LZMA decoder: SharpCompress's LZMA coder does the decoding.
using System.IO;
using SharpCompress.Compressors.LZMA;

namespace SevenZip.Compression.LZMA
{
	/// <summary>
	/// Reads the raw LZMA stream that Encoder writes, given the 5 property bytes it wrote.
	/// </summary>
	public class Decoder : ISetDecoderProperties
	{
		byte[] _properties;

		public void SetDecoderProperties(byte[] properties)
		{
			_properties = properties;
		}

		/// <summary>
		/// Decodes outSize bytes from inSize bytes of input; a stream that does not decode to
		/// exactly that throws.
		/// </summary>
		public void Code(Stream inStream, Stream outStream, long inSize, long outSize, ICodeProgress progress)
		{
			// As in the SDK, nothing is decoded for no output (LzmaStream would count the five
			// bytes that start the range decoder as unread input and throw).
			if (outSize == 0)
			{
				return;
			}
			// Not disposed: that would close inStream, which the SDK leaves to the caller.
			LzmaStream lzma = new LzmaStream(_properties, inStream, inSize, outSize);
			lzma.CopyTo(outStream);
		}
	}
}
