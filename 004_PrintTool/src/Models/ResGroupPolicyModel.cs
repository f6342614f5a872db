/*
 * Data contract for a group policy response: a header with a result code, and a body with the
 * group's print settings, which GroupPolicyModel.Copy reads. The two setting lists are serialized
 * through private fields. Their public properties return an empty list when a field is null, so
 * readers of the properties never get null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PrintTool.Models
{
    [DataContract]
    public class ResGroupPolicyModel : ResBaseModel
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
            [DataMember(Name = "allowedCharTypeSetting", Order = 1)]
            public string AllowedCharTypeSetting { get; set; }
            [DataMember(Name = "allowedSecretNumberSetting", Order = 2)]
            public string AllowedSecretNumberSetting { get; set; }
            [DataMember(Name = "printableCountSetting", Order = 3)]
            public string PrintableCountSetting { get; set; }
            [DataMember(Name = "printableCount", Order = 4)]
            public string PrintableCount { get; set; }
            [DataMember(Name = "keepNumberOfDaysSetting", Order = 5)]
            public string KeepNumberOfDaysSetting { get; set; }
            /// <summary>
            /// The DataMember attribute is on the private field, not on the property, so the
            /// serializer reads and writes the field directly and skips the getter's null check.
            /// The initializer gives an empty list to instances created with new.
            /// </summary>
            [DataMember(Name = "allowedColorModeSettingList", Order = 6)]
            private List<string> allowedColorModeSettingList = new List<string>();
            [DataMember(Name = "allowedBothSidesSettingList", Order = 7)]
            private List<string> allowedBothSidesSettingList = new List<string>();
            [DataMember(Name = "allowedMarginSetting", Order = 8)]
            public String AllowedMarginSetting { get; set; }

            public List<String> AllowedColorModeSettingList {
                get
                {
                    // While the field is null, each call returns a fresh empty list, so items
                    // added to that list are not kept. Assign a list through the setter to store
                    // values.
                    if(allowedColorModeSettingList == null)
                    {
                        return new List<string>();
                    }
                    return allowedColorModeSettingList;
                }
                set
                {
                    allowedColorModeSettingList = value;
                }
            }
            public List<String> AllowedBothSidesSettingList {
                get
                {
                    // Same null handling as AllowedColorModeSettingList: a fresh empty list is
                    // returned on every call while the field is null.
                    if (allowedBothSidesSettingList == null)
                    {
                        return new List<string>();
                    }
                    return allowedBothSidesSettingList;
                }
                set
                {
                    allowedBothSidesSettingList = value;
                }
            }
        }
    }
}
