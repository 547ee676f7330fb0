/*
 * Decodes fixed-width symbols bit by bit, using a binary tree of adaptive probability models read
 * from a range Decoder.
 */
namespace SevenZip.Compression.RangeCoder
{
	internal struct BitTreeDecoder
	{
		/// <summary>
		/// Holds 2^NumBitLevels models and is indexed from 1, so slot 0 is never used.
		/// </summary>
		private BitDecoder[] Models;
		private int NumBitLevels;

		public BitTreeDecoder( int numBitLevels )
		{
			NumBitLevels = numBitLevels;
			Models = new BitDecoder[ 1 << numBitLevels ];
		}

		public void Init()
		{
			// Starts at 1 because node 0 is never visited.
			for( uint index = 1; index < ( 1 << NumBitLevels ); index++ )
			{
				Models[ index ].Init();
			}
		}

		public uint Decode( Decoder rangeDecoder )
		{
			uint node = 1;
			for( int level = NumBitLevels; level > 0; level-- )
			{
				// Walks down the tree most significant bit first, e.g. 3 levels reading 1, 0, 1
				// visit nodes 1, 3, 6 and end at 13.
				node = ( node << 1 ) + Models[ node ].Decode( rangeDecoder );
			}
			// Removes the leading 1 bit, so 13 - 8 gives the symbol 5.
			return node - ( 1u << NumBitLevels );
		}

		public uint ReverseDecode( Decoder rangeDecoder )
		{
			uint node = 1;
			uint symbol = 0;
			for( int bitIndex = 0; bitIndex < NumBitLevels; bitIndex++ )
			{
				uint bit = Models[ node ].Decode( rangeDecoder );
				node <<= 1;
				node += bit;
				// Places each bit at its own position, least significant first; bits 1, 0, 1 give
				// 1 + 0 + 4 = 5.
				symbol |= bit << bitIndex;
			}
			return symbol;
		}

		/// <summary>
		/// Works the same as the instance ReverseDecode, but over a shared model array offset by
		/// startIndex.
		/// </summary>
		public static uint ReverseDecode( BitDecoder[] Models, uint startIndex, Decoder rangeDecoder, int NumBitLevels )
		{
			uint node = 1;
			uint symbol = 0;
			for( int bitIndex = 0; bitIndex < NumBitLevels; bitIndex++ )
			{
				uint bit = Models[ startIndex + node ].Decode( rangeDecoder );
				node <<= 1;
				node += bit;
				symbol |= bit << bitIndex;
			}
			return symbol;
		}
	}
}
