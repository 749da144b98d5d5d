/*
 * Contract for types that read and write themselves as XML.
 */
namespace BWXmlEx
{
    public interface BWXmlObject
    {
        void FromXml(BWXmlInput input);
        void ToXml(BWXmlOutput output);
    }
}
