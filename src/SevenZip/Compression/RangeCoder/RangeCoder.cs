// Stand-in for the LZMA SDK's range decoder: the parts that BitTreeDecoder.cs uses.
using System.IO;

namespace SevenZip.Compression.RangeCoder
{
	/// <summary>
	/// Binary range decoder: Code is where the input lies inside the current Range.
	/// </summary>
	class Decoder
	{
		public const uint kTopValue = (1 << 24);

		public uint Range;
		public uint Code;
		public Stream Stream;

		public void Init(Stream stream)
		{
			Stream = stream;
			Code = 0;
			Range = 0xFFFFFFFF;
			for (int i = 0; i < 5; i++)
			{
				Code = (Code << 8) | (byte)Stream.ReadByte();
			}
		}

		/// <summary>
		/// Widens Range again with the next input byte once it has shrunk below kTopValue.
		/// </summary>
		public void Normalize()
		{
			while (Range < kTopValue)
			{
				Code = (Code << 8) | (byte)Stream.ReadByte();
				Range <<= 8;
			}
		}
	}

	/// <summary>
	/// One adaptive bit probability, out of 1 << kNumBitModelTotalBits.
	/// </summary>
	struct BitDecoder
	{
		public const int kNumBitModelTotalBits = 11;
		public const uint kBitModelTotal = (1 << kNumBitModelTotalBits);
		const int kNumMoveBits = 5;

		uint _prob;

		public void Init()
		{
			_prob = kBitModelTotal >> 1;
		}

		public uint Decode(Decoder rangeDecoder)
		{
			uint bound = (rangeDecoder.Range >> kNumBitModelTotalBits) * _prob;
			uint bit;
			if (rangeDecoder.Code < bound)
			{
				rangeDecoder.Range = bound;
				_prob += (kBitModelTotal - _prob) >> kNumMoveBits;
				bit = 0;
			}
			else
			{
				rangeDecoder.Range -= bound;
				rangeDecoder.Code -= bound;
				_prob -= _prob >> kNumMoveBits;
				bit = 1;
			}
			rangeDecoder.Normalize();
			return bit;
		}
	}
}
