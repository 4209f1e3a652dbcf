using System.IO;
using System.Xml.Serialization;

namespace CS.Base.Doc
{
    /// <summary>
    /// Writes an object to an XML file and reads it back, with XmlSerializer: public fields and
    /// read/write properties are saved, and T needs a public parameterless constructor.
    /// </summary>
    public static class ObjectXMLSerializer<T>
    {
        /// <summary>
        /// Creates or overwrites the file. Throws when the folder does not exist or the file
        /// cannot be written.
        /// </summary>
        public static void Save(T obj, string file)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (FileStream fs = new FileStream(file, FileMode.Create))
            {
                serializer.Serialize(fs, obj);
            }
        }

        /// <summary>
        /// Throws when the file is missing or is not a T.
        /// </summary>
        public static T Load(string file)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read))
            {
                return (T)serializer.Deserialize(fs);
            }
        }
    }
}
