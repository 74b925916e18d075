/*
 * Converts between JSON text and data-contract objects with DataContractJsonSerializer, always
 * passing through UTF-8 bytes in a MemoryStream.
 */
using System.Windows;  
using System.Runtime.Serialization.Json;  
using System.Text;  
using System.IO;  

namespace ChargeMaster
{
    public static class JSON
    {
        public static T parse<T>(string jsonString)
        {
            using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(jsonString)))
            {
                var serializer = new DataContractJsonSerializer(typeof(T));
                // Text that does not match T's contract makes ReadObject throw instead of
                // returning a partial object.
                return (T)serializer.ReadObject(ms);
            }
        }

        public static string stringify(object jsonObject)
        {
            using (var ms = new MemoryStream())
            {
                // Serializes by the runtime type, so a null argument fails at GetType and a
                // derived object is written with its own contract.
                new DataContractJsonSerializer(jsonObject.GetType()).WriteObject(ms, jsonObject);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }
    }
}
