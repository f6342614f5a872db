/*
 * Data contract for a response made of a header carrying a result code and a body carrying a group
 * id. The serializer maps each member by the given name and order.
 */
using System.Runtime.Serialization;

namespace PrintTool.Models
{
    [DataContract]
    public class ResGroupIdModel : ResBaseModel
    {
        [DataMember(Name = "resultHeader", Order = 0)]
        public ResHeaderModel ResultHeader { get; set; }
        [DataMember(Name = "resultBody", Order = 1)]
        public ResBodyModel ResultBody { get; set; }

        [DataContract]
        public class ResHeaderModel
        {
            [DataMember(Name = "resultCode", Order = 0)]
            public string ResultCode { get; set; }
        }

        [DataContract]
        public class ResBodyModel
        {
            [DataMember(Name = "groupId", Order = 0)]
            public string GroupId { get; set; }
        }
    }
}
