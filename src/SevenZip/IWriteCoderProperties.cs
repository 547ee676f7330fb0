/*
 * Contract for a single method that writes coder properties into a caller-supplied Stream.
 */
namespace SevenZip
{
    public interface IWriteCoderProperties
    {
        void WriteCoderProperties(System.IO.Stream outStream);
    }
};
