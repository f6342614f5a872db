/*
 * Holds one group's print policy in properties that only this class can set, and fills them all in
 * one step from a deserialized ResGroupPolicyModel response body. Copy takes the string settings
 * as they are and builds new lists from the two setting lists, so changes made later to the
 * response's list objects do not reach this model.
 */
using PrintTool.Models;
using System;
using System.Collections.Generic;

namespace PrintTool.Models
{
    public class GroupPolicyModel
    {
        public string GroupId { get; private set; }
        public string AllowedCharTypeSetting { get; private set; }
        public string AllowedSecretNumberSetting { get; private set; }
        public string PrintableCountSetting { get; private set; }
        public string PrintableCount { get; private set; }
        public string KeepNumberOfDaysSetting { get; private set; }
        public List<String> AllowedColorModeSettingList { get; private set; }
        public List<string> AllowedBothSidesSettingList { get; private set; }
        public String AllowedMarginSetting { get; private set; }

        /// <summary>
        /// モデルコピー
        /// </summary>
        /// <param name="model"></param>
        public void Copy(ResGroupPolicyModel model)
        {
            // Copy needs model.ResultBody to be non-null. Every property is overwritten, so a
            // second call replaces the whole policy rather than merging into it.
            GroupId = model.ResultBody.GroupId;
            AllowedCharTypeSetting = model.ResultBody.AllowedCharTypeSetting;
            AllowedSecretNumberSetting = model.ResultBody.AllowedSecretNumberSetting;
            PrintableCountSetting = model.ResultBody.PrintableCountSetting;
            PrintableCount = model.ResultBody.PrintableCount;
            KeepNumberOfDaysSetting = model.ResultBody.KeepNumberOfDaysSetting;
            // The response getters return an empty list when their backing field is null, so these
            // copy constructors always receive a list.
            AllowedColorModeSettingList = new List<string>(model.ResultBody.AllowedColorModeSettingList);
            AllowedBothSidesSettingList = new List<string>(model.ResultBody.AllowedBothSidesSettingList);
            AllowedMarginSetting = model.ResultBody.AllowedMarginSetting;
        }
    }
}
