/*
 * Static helpers over System.Xml that find, create, read and write named child elements, used by
 * the XML serialize stream. Children are matched by exact Name. GetChildNode finds or else creates
 * and appends a child, while firstChildElement and FindChild only find. SetValue writes a child's
 * text and GetValue reads it back with Convert.ChangeType. SearchNode scans siblings for one whose
 * named child holds a given text, AddNode always appends a new element, and SetXmlHeader with
 * GetXmlRoot set up a document.
 */
using System;
using System.Xml;


namespace SerializeBasic
{
    /// <summary>
    /// Xml文件相关操作基础类
    /// </summary>
    public static class XmlFileUtil
    {
        /// <summary> 寻找第一个子节点 </summary>
        /// <param name="xmlNode">父节点</param>
        /// <param name="strKey">子节点名称</param>
        /// <param name="index">查找索引</param>
        /// <returns>第一个子节点</returns>
        public static XmlNode firstChildElement(this XmlNode xmlNode, string strKey,int index=-1)
        {
            if (xmlNode == null)
                return null;
            // With index -1 the first child named strKey is returned. Otherwise index is compared
            // with the position among all child nodes, not among matching ones. For children a, b,
            // a and key "a", index 2 returns the third child, while index 1 returns null because
            // position 1 is b.
            for (int i = 0; i < xmlNode.ChildNodes.Count; i++)
            {
                XmlNode tmpXn = xmlNode.ChildNodes[i];
                if (tmpXn.Name == strKey)
                {
                    if (index == -1)
                    {
                        return tmpXn;
                    }

                    if (index == i)
                    {
                        return tmpXn;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// 设置节点内容值
        /// </summary>
        /// <param name="parent">父节点</param>
        /// <param name="strKey">节点名称</param>
        /// <param name="strValue">设置值</param>
        /// <returns>true or false</returns>
        public static bool SetValue<T>(XmlNode parent, string strKey, T strValue)
        {
            if (string.IsNullOrEmpty(strKey) || parent == null)
                return false;
            // GetChildNode creates the child when it is missing, so a set always lands on a node.
            // When several share the name, the first one is used.
            XmlNode node1 = GetChildNode(parent, strKey);
            XmlNode node2 = node1.FirstChild;
            if (node2 != null)
                XmlFileUtil.RemoveChild(node1, node2);
            // Setting InnerText replaces the node's whole content with a single text value.
            node1.InnerText = strValue?.ToString();
            return true;
        }

        /// <summary>
        /// 得到节点值
        /// </summary>
        /// <param name="parent">父节点</param>
        /// <param name="strKey">要取得值的节点名称</param>
        /// <param name="strValue">值</param>
        /// <returns>true or false</returns>
        public static bool GetValue<T>(XmlNode parent, string strKey, out T strValue)
        {
            // When the child is missing or has no content, this returns false and strValue stays at
            // default(T).
            strValue = default(T);

            if (string.IsNullOrEmpty(strKey) || parent == null)
                return false;
            // A missing child makes node1 null, so node2 is null as well. An empty element such as
            // <a/> also has no first child, and both cases return false.
            XmlNode node1 = firstChildElement(parent, strKey);
            XmlNode node2 = node1?.FirstChild;
            if (node2 == null)
            {
                return false;
            }
            // Only the text of the child's first node is converted. If the text cannot be
            // converted to T, Convert.ChangeType throws instead of this method returning false.
            strValue = (T)Convert.ChangeType(node2.InnerText, typeof(T));
            return true;
        }

        /// <summary>
        /// 在parent下添加一个子节点child
        /// </summary>
        /// <param name="parent">父节点</param>
        /// <param name="child">子节点</param>
        public static void AppendChild(XmlNode parent, XmlNode child)
        {
            parent.AppendChild(child);
        }

        /// <summary>
        /// 在parent下移除一个子节点child
        /// </summary>
        /// <param name="parent">父节点</param>
        /// <param name="child">子节点</param>
        public static void RemoveChild(XmlNode parent, XmlNode child)
        {
            parent.RemoveChild(child);
        }

        /// <summary>
        /// 在父节点下获取一个子节点（若存在则直接返回，不存在则创建后返回）
        /// </summary>
        /// <param name="parent">父节点</param>
        /// <param name="strKey">子节点名称</param>
        /// <returns>子节点</returns>
        public static XmlNode GetChildNode(XmlNode parent, string strKey, int index=-1)
        {
            XmlDocument doc = parent.OwnerDocument;
            if (parent == null)
            {
                return doc.CreateElement("");
            }

            // When index is given but does not match, a new node is appended even if siblings with
            // the same name already exist.
            XmlNode node = firstChildElement(parent, strKey,index);
            if (node == null)
            {
                node = doc.CreateElement(strKey);
                parent.AppendChild(node);
            }
            return node;
        }

        public static XmlNode FindChild(XmlNode parent,string strTag)
        {
            return firstChildElement(parent, strTag);
        }

        /// <summary>
        /// 搜索指定节点，与AddNode唯一区别：若不存在则返回null
        /// </summary>
        /// <param name="parent">父节点</param>
        /// <param name="strKey">要查找的节点名称</param>
        /// <param name="strValue">节点内容</param>
        /// <returns>Node or null</returns>
        public static XmlNode SearchNode(XmlNode parent, string strKey, string strValue)
        {
            if (parent == null || string.IsNullOrEmpty(strKey) || string.IsNullOrEmpty(strValue))
                return null;

            // Walks the direct children of parent. For each one it reads that child's own strKey
            // child and stops at the first match. If the loop runs past the last sibling, node is
            // null and null is returned. Example: with parent holding <row><id>7</id></row>,
            // SearchNode(parent, "id", "7") returns that row.
            XmlNode node=parent.FirstChild;
            for (; node != null; node = node.NextSibling)
            {
                string strV;
                if (GetValue(node, strKey, out strV))
                {
                    if (strValue == strV)
                    {
                        break;
                    }
                }
            }


            return node;
        }

        /// <summary>
        /// 在父节点下添加指定名称节点
        /// </summary>
        /// <param name="parent">父节点</param>
        /// <param name="strKey">节点名称</param>
        public static XmlNode AddNode(XmlNode parent, string strKey)
        {
            if (parent == null || string.IsNullOrEmpty(strKey))
            {
                return null;
            }
            XmlDocument doc = parent.OwnerDocument;
            // A new element is always created and appended at the end, even when one with the same
            // name already exists.
            XmlNode newNode = doc.CreateElement(strKey);

            AppendChild(parent, newNode);
            return newNode;
        }

        /// <summary>
        /// 为xmldoc指定XML文件头格式
        /// </summary>
        /// <param name="xmlDoc">xmlDocument对象</param>
        public static void SetXmlHeader(XmlDocument xmlDoc)
        {
            // An XML declaration has to be the first node of the document, so this runs before the
            // root element is added, as the stream constructor does.
            XmlDeclaration xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null);//表示1.0版的xml，和UTF-8的编码
            xmlDoc.AppendChild(xmldecl);
        }

        public static XmlNode GetXmlRoot(XmlDocument doc,string strKey)
        {
            // An existing document element is returned whatever its name is; strKey is used only
            // when a new root has to be created.
            XmlElement docElement = doc.DocumentElement; //定义docElement
            if (docElement == null)
            {
                docElement = doc.CreateElement(strKey);
                doc.AppendChild(docElement); //创建主节点
            }
            return docElement;
        }

    }
}
