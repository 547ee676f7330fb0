/*
 * Contract for a callback that receives input and output sizes as two long values.
 */
namespace SevenZip
{
    public interface ICodeProgress
    {
        void SetProgress(long inSize, long outSize);
    };
};
