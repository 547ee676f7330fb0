// Stand-in for the LZMA SDK's CoderPropID: the property ids that SavegameManager passes to the LZMA encoder.
namespace SevenZip
{
	/// <summary>
	/// Names the coder properties that ISetCoderProperties pairs with values.
	/// </summary>
	public enum CoderPropID
	{
		DictionarySize,
		PosStateBits,
		LitContextBits,
		LitPosBits,
		NumFastBytes,
		MatchFinder,
		Algorithm,
		EndMarker
	}
}
