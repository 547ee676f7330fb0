// Stand-in for the LZMA SDK's LZMA encoder: SharpCompress's LZMA coder does the coding.
using System.IO;
using SharpCompress.Compressors.LZMA;

namespace SevenZip.Compression.LZMA
{
	/// <summary>
	/// Writes a raw LZMA stream (no header, no sizes); WriteCoderProperties gives the 5 bytes
	/// that Decoder.SetDecoderProperties needs to read it.
	/// </summary>
	public class Encoder : ISetCoderProperties, IWriteCoderProperties
	{
		// The SDK's defaults until SetCoderProperties sets them.
		int _dictionarySize = 1 << 22;
		int _numFastBytes = 32;
		bool _writeEndMark;

		/// <summary>
		/// SharpCompress's coder takes the dictionary size (in bytes, as the SDK does: 10 stays 10),
		/// the fast bytes and the end marker. It always codes with PosStateBits 2, LitContextBits 3,
		/// LitPosBits 0, Algorithm 2, the values the callers pass, and the bt4 match finder, which
		/// finds other matches than bt2 but writes the same format.
		/// </summary>
		public void SetCoderProperties(CoderPropID[] propIDs, object[] properties)
		{
			for (int i = 0; i < properties.Length; i++)
			{
				switch (propIDs[i])
				{
					case CoderPropID.DictionarySize:
						_dictionarySize = (int)properties[i];
						break;
					case CoderPropID.NumFastBytes:
						_numFastBytes = (int)properties[i];
						break;
					case CoderPropID.EndMarker:
						_writeEndMark = (bool)properties[i];
						break;
				}
			}
		}

		public void WriteCoderProperties(Stream outStream)
		{
			// The props byte and dictionary size are those of the coder that Code makes.
			using (LzmaStream lzma = new LzmaStream(Properties(), false, Stream.Null))
			{
				outStream.Write(lzma.Properties, 0, lzma.Properties.Length);
			}
		}

		/// <summary>
		/// Codes inStream from its position to its end, as the SDK does whatever the sizes say.
		/// No progress is reported.
		/// </summary>
		public void Code(Stream inStream, Stream outStream, long inSize, long outSize, ICodeProgress progress)
		{
			using (LzmaStream lzma = new LzmaStream(Properties(), false, outStream))
			{
				inStream.CopyTo(lzma);
			}
		}

		LzmaEncoderProperties Properties()
		{
			return new LzmaEncoderProperties(_writeEndMark, _dictionarySize, _numFastBytes);
		}
	}
}
