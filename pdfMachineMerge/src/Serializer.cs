using System.IO;
using System.Text;
using System.Runtime.Serialization.Json;
using System;

namespace pdfMachineMerge {
    public class Serializer {
        public static string serialize(object ob) {
            return ob.GetType().ToString() + "," + Serializer.serialize(ob.GetType(), ob);
        }
        /// <summary>
        /// Uses a field type string to deserialize.
        /// </summary>
        /// <param name="s">Namespace and class name, a comma, then the serialized value</param>
        public static object deSerialize(string s) {
            // Expects "TypeName,json"; the first comma splits them, so type names cannot contain a
            // comma.
            int comma = s.IndexOf(',');
            string className = s.Substring(0, comma);
            string val = s.Substring(comma + 1);
            // An instance is created only to get its Type, so the type needs a public
            // parameterless constructor and must be in the calling assembly.
            return Serializer.deSerialize(System.Activator.CreateInstance(null, className).Unwrap().GetType(), val);
        }

        /// <summary>
        /// Uses a live type object to serialize.
        /// </summary>
        public static string serialize(Type typ, Object ob) {
            DataContractJsonSerializer d = new DataContractJsonSerializer(typ);
            var ms = new MemoryStream();
            d.WriteObject(ms, ob);
            ms.Close();
            // DataContractJsonSerializer writes UTF-8, so the bytes are decoded as UTF-8 to match.
            return System.Text.Encoding.UTF8.GetString(ms.ToArray());
        }

        /// <summary>
        /// Use a live type object to deserialize.
        /// </summary>
        public static object deSerialize(Type typ, string jsonString) {
            DataContractJsonSerializer d = new DataContractJsonSerializer(typ);
            var ms = new MemoryStream(UTF8Encoding.UTF8.GetBytes(jsonString));
            return d.ReadObject(ms);
        }
    }
}
