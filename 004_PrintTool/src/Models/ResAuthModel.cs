/*
 * Response model listing the tenants returned after authentication, each with an id, a name, an
 * admin flag and a global-code permission.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace PrintTool.Models
{
	[DataContract]
    public class ResAuthModel : ResBaseModel
    {
        [DataMember(Name = "tenants")]
        private List<Tenant> _tenants = new List<Tenant>();
        public List<Tenant> Tenants { get { return _tenants; } set { _tenants = value; } }

        /// <summary>
        /// Contract for one tenant; its string properties read as empty when the JSON value is
        /// missing or null.
        /// </summary>
        [DataContract]
        public class Tenant
        {
            [DataMember(Name = "id", Order = 0)]
            private string _id;
            public string Id { get { return (_id != null) ? _id : ""; } set { _id = value; } }

            [DataMember(Name = "name", Order = 1)]
            private string _name;
            public string Name { get { return (_name != null) ? _name : ""; } set { _name = value; } }

            [DataMember(Name = "isAdmin", Order = 2)]
            private bool _isAdmin;
            /// <summary>
            /// Boolean flags read as false when the JSON leaves them out.
            /// </summary>
            public bool IsAdmin { get { return _isAdmin; } set { _isAdmin = value; } }

            [DataMember(Name = "canUseGlobalCode", Order = 3)]
            private bool _canUseGlobalCode;
            public bool CanUseGlobalCode { get { return _canUseGlobalCode; } set { _canUseGlobalCode = value; } }
        }
    }
}
