/*
 * Base for request models; GetJson turns the object into a UTF-8 JSON string with the data
 * contract serializer.
 */
using System.Text;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace PrintTool.Models
{
	[DataContract]
    public class ReqBaseModel
    {
        public string GetJson()
        {
            string json = "";

            // GetType gives the derived type, so subclass data members are included.
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(this.GetType());
            using (MemoryStream ms = new MemoryStream())
            {
                serializer.WriteObject(ms, this);
                json = Encoding.UTF8.GetString(ms.ToArray());
            }

            return json;
        }
    }
}
