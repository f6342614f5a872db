/*
 * Adds a PIN to the inherited title and isGlobal fields, placed third in the JSON after them.
 */
using System.Runtime.Serialization;

namespace PrintTool.Models
{
    [DataContract]
    public class ReqPrintsModel : ReqPrintsNoPinModel
    {
        /// <summary>
        /// PINCode
        /// </summary>
        [DataMember(Name = "pin", Order = 2)]
        private string _pin;
        public string Pin
        {
            get { return (_pin != null) ? _pin : ""; }
            set { _pin = value; }
        }

    }
}
