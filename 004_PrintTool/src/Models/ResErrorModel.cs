/*
 * Error response carrying a code string and a list of string parameters.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace PrintTool.Models
{
	[DataContract]
    public class ResErrorModel : ResBaseModel
    {
        [DataMember(Name = "code", Order = 0)]
        private string _code;
        public string Code { get { return (_code == null) ? "" : _code; } set { _code = value; } }

        [DataMember(Name = "parameters", Order = 1)]
        private List<string> _parameters = new List<string>();
        /// <summary>
        /// When the stored list is null, a new empty list is returned on every read, so items added
        /// to it are not kept.
        /// </summary>
        public List<string> Parameters { get { return (_parameters == null) ? new List<string>() : _parameters; } set { _parameters = value; } }
    }
}
