/*
 * Holds one XmlDocument loaded in the constructor. The get and set methods read or replace the
 * InnerText of the first node an XPath selects, and changes reach disk only when Save rewrites the
 * whole file.
 */
using System;
using System.Xml;

namespace WordpressPublishPlugin
{
    /// <summary>
    /// 读写XML配置文件，节点以XPath路径指定，如"Config/user"
    /// </summary>
    public class cXmlIO
    {
        private string m_FileName;
        private XmlDocument m_Doc;

        public cXmlIO(string fileName)
        {
            m_FileName = fileName;
            m_Doc = new XmlDocument();
            m_Doc.Load(fileName);
        }

        public string GetNodeValue(string nodePath)
        {
            // A path that matches no node gives null here, so this throws NullReferenceException.
            return m_Doc.SelectSingleNode(nodePath).InnerText;
        }

        public void SetNodeValue(string nodePath, string value)
        {
            m_Doc.SelectSingleNode(nodePath).InnerText = value;
        }

        public void Save()
        {
            m_Doc.Save(m_FileName);
        }
    }
}
