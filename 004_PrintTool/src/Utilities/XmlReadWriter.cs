/*
 * Thin helpers over LINQ to XML for settings files: load a document, select elements by an XPath
 * such as a slash-separated element path, and read an optional attribute.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using System.Xml.XPath;

namespace PrintTool.Utilities
{
    /// <summary>
    /// 設定XMLの読み込み
    /// </summary>
    public static class XmlReadWriter
    {
        public static XDocument Load(string path)
        {
            return XDocument.Load(path);
        }

        /// <summary>
        /// pathに一致する要素を返す(例: "AppSettings/SettingList/Setting")
        /// </summary>
        public static IEnumerable<XElement> Read(XDocument document, string path)
        {
            return document.XPathSelectElements(path);
        }

        /// <summary>
        /// 属性があればvalueに入れてtrueを返す
        /// </summary>
        public static bool GetAttribute(XElement element, string name, ref string value)
        {
            XAttribute attribute = element.Attribute(name);
            if (attribute == null)
            {
                // value keeps whatever the caller set, so a default passed in survives a missing
                // attribute.
                return false;
            }
            value = attribute.Value;
            return true;
        }
    }
}
