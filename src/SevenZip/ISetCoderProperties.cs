/*
 * Contract taking CoderPropID identifiers alongside an equal-purpose array of untyped objects.
 */
namespace SevenZip
{
    public interface ISetCoderProperties
    {
        void SetCoderProperties(CoderPropID[] propIDs, object[] properties);
    };
};
