/*
 * Request body with a shared flag and a PIN, serialized as isShared and then pin; Pin reads as
 * empty when unset.
 */
using System.Runtime.Serialization;

namespace PrintTool.Models
{
	[DataContract]
    public class ReqPrintInfoModel : ReqBaseModel
    {
        [DataMember(Name = "isShared", Order = 0)]
        private bool _isShared;
        public bool IsShared { get { return _isShared; } set { _isShared = value; } }

        [DataMember(Name = "pin", Order = 1)]
        private string _pin;
        public string Pin
        {
            get { return (_pin != null) ? _pin : ""; }
            set { _pin = value; }
        }
    } 
}
