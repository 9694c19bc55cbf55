/*
 * Round-trips objects through XML text with XmlSerializer. ConvertToString writes a value of type
 * T as an XML string and ConvertFromString reads one back, so both calls must use the same T.
 */
using System.IO;
using System.Xml.Serialization;

namespace TimeClockServiceManager.Data
{
    public class SerializeData
    {
        public string ConvertToString<T>(T value)
        {
            var xmlSerializer = new XmlSerializer(typeof(T));
            var stringWriter = new StringWriter();
            xmlSerializer.Serialize(stringWriter, value);
            return stringWriter.ToString();
        }

        public T ConvertFromString<T>(string str)
        {
            var xmlSerializer = new XmlSerializer(typeof(T));
            return (T)xmlSerializer.Deserialize(new StringReader(str));
        }
    }
}
