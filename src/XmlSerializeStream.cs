/*
 * Implements ISerializeStream over an XmlDocument bound to one file and opened for either saving
 * or loading, a mode fixed for the object's lifetime. A stack of elements holds the current
 * position: the constructor pushes the root, Push descends into a child and Pop goes back up. The
 * Ser overloads read or write named children of the element on top of the stack. In load mode the
 * file is parsed in the constructor. In save mode the FileStream is created, and the file
 * truncated, in the constructor, but the document is written to it only in Closed. Callers must
 * therefore pair each Push with a Pop and always call Closed to release the file.
 */
using NovelMedicalInterface.NovelApp;
using NovelMedicalInterface.Serialize;
using CommonUtil;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Xml;

namespace SerializeBasic
{
    public class XmlSerializeStream : ISerializeStream
    {
        private void SaveXmlFile(string fileName, XmlDocument xmlDoc)
        {
            string strFilePath = Path.GetDirectoryName(fileName);
            if (!string.IsNullOrEmpty(strFilePath) && !Directory.Exists(strFilePath))
            {
                Directory.CreateDirectory(strFilePath);
            }

            xmlDoc.Save(fileName);
        }


        private XmlElement GetCurrentNode()
        {
            // With an empty stack a fresh detached element is returned instead. Otherwise the top
            // is read without being removed, and every Ser, Push and GetSize call works relative
            // to it.
            if (m_nodeRoute.Count == 0)
            {
                return m_DomDoc.CreateElement("");
            }
            return m_nodeRoute.Peek();
        }

        private string fileName;
        private bool m_bIsForSave;
        private IApplication pApp;
        /// <summary>
        /// The root is at the bottom of the stack. A Push that finds no node pushes null, which
        /// GetSize, GetTag and the list Ser overloads check for.
        /// </summary>
        private Stack<XmlElement> m_nodeRoute;
        private XmlDocument m_DomDoc;

        //XML文件Root结点
        private string strNucMedXmlFileRoot = "NucMed_Template";
        /// <summary>
        /// Held open from the constructor until Closed. In save mode the file is already truncated
        /// while the document is still being built.
        /// </summary>
        private FileStream fileStream = null;

        public XmlSerializeStream(bool bIsForSave, string xmlPath,IApplication app=null)
        {
            m_bIsForSave = bIsForSave;
            fileName = xmlPath;
            pApp = app;
            m_DomDoc = new XmlDocument();
            m_nodeRoute = new Stack<XmlElement>();
            if (m_bIsForSave)
            {
                string strPath = Path.GetDirectoryName(fileName);
                if(!string.IsNullOrEmpty(strPath) && !Directory.Exists(strPath))
                {
                    Directory.CreateDirectory(strPath);
                }
                // FileMode.Create empties any existing file at once. The XML declaration is added
                // before the root so that it comes first in the document.
                fileStream = new FileStream(xmlPath, FileMode.Create, FileAccess.ReadWrite);
                XmlFileUtil.SetXmlHeader(m_DomDoc);  
            }
            else
            {
                //判断文件是否存在
                if (!File.Exists(xmlPath))
                {
                    // In load mode a missing file throws here, before any stream is opened.
                    throw new Exception("文件不存在");
                }
                fileStream = new FileStream(xmlPath, FileMode.Open, FileAccess.Read);
                try
                {
                    m_DomDoc.Load(fileStream);
                }
                catch
                {
                    // On a parse failure the stream is disposed so the file is not left open, and
                    // the bare throw rethrows the original exception unchanged.
                    fileStream.Dispose();
                    throw;
                }
            }

            // In load mode the existing root is reused whatever its name is. In save mode the
            // empty document gets a new root element.
            var xml= XmlFileUtil.GetXmlRoot(m_DomDoc, strNucMedXmlFileRoot);
            m_nodeRoute.Push(xml as XmlElement);
        }


        public void Ser(string strTagName, ref object pTagValue, object strDefaultValue = null)
        {
            XmlElement xe = GetCurrentNode();
            if (m_bIsForSave)
            {
                string strValue = ConvertManager.Convert(pTagValue);
                XmlFileUtil.SetValue(xe, strTagName, strValue);
            }
            else
            {
                string strValue = "";

                if (XmlFileUtil.GetValue(xe, strTagName, out strValue))
                {
                    // The stored text is converted to the runtime type of the current pTagValue,
                    // so the caller must pass a non-null value to act as the type. A missing tag
                    // leaves the value unchanged.
                    pTagValue = ConvertManager.Convert(pTagValue.GetType(), strValue);
                }
            }
        }
        public void Ser(string strTagName, ref string strTagValue, string strDefaultValue)
        {
            XmlElement xe = GetCurrentNode();
            if (m_bIsForSave)
            {
                XmlFileUtil.SetValue(xe, strTagName, strTagValue);
            }
            else
            {
                // A missing child, or one without content, gives strDefaultValue.
                if (!XmlFileUtil.GetValue(xe, strTagName, out strTagValue))
                    strTagValue = strDefaultValue;
            }
        }

        public void Ser(string strTagName, string strListTagName, ref List<string> vecListValue, string strDefaultValue)
        {
            XmlElement xe = GetCurrentNode();
            if (xe == null)
                return;

            //修改当前节点下listtag值
            if (m_bIsForSave)
            {
                XmlNode node1 = XmlFileUtil.GetChildNode(xe, strTagName);

                // The old list node is removed, and GetChildNode then creates an empty one at the
                // end of the parent, so earlier items do not remain.
                xe.RemoveChild(node1);
                node1 = XmlFileUtil.GetChildNode(xe, strTagName);
                                
                this.Push(ref strTagName);
                for (int i = 0; i < vecListValue.Count; i++)
                {
                    XmlNode node2 = XmlFileUtil.AddNode(node1, strListTagName);
                    node2.InnerText = vecListValue[i];
                }                
                this.Pop();
            }
            else
            {
                // In load mode GetChildNode creates the list node in the loaded document when it
                // is missing, so the loop then finds no items and the list comes back empty.
                XmlNode node1 = XmlFileUtil.GetChildNode(xe, strTagName);
                this.Push(ref strTagName);
                vecListValue.Clear();
                XmlNode node2 = XmlFileUtil.firstChildElement(node1, strListTagName);
                while (node2 != null)
                {

                    XmlNode node3 = node2.FirstChild;
                    string newvalue;
                    if (node3 == null)
                        newvalue = strDefaultValue;
                    else
                        newvalue = node3.InnerText;
                    vecListValue.Add(newvalue);

                    // Goes to the next sibling with the item name, skipping other nodes in
                    // between.
                    node2 = node2.NextSibling;
                    for (; node2 != null; node2 = node2.NextSibling)
                        if (node2.Name == strListTagName)
                            break;
                }
                this.Pop();
            }
        }


        public void Ser(string strTagName, string strListTagName, ref List<object> vecListValue)
        {
            XmlElement xe = GetCurrentNode();
            if (xe == null)
                return;

            //修改当前节点下listtag值
            if (m_bIsForSave)
            {
                XmlNode node1 = XmlFileUtil.GetChildNode(xe, strTagName);

                xe.RemoveChild(node1);
                node1 = XmlFileUtil.GetChildNode(xe, strTagName);

                this.Push(ref strTagName);
                for (int i = 0; i < vecListValue.Count; i++)
                {
                    XmlNode node2 = XmlFileUtil.AddNode(node1, strListTagName);
                    node2.InnerText =ConvertManager.Convert(vecListValue[i]);
                }
                this.Pop();
            }
            else
            {
                // The first element is needed as a type template for the conversion, so an empty
                // list is returned untouched and nothing is read.
                if (vecListValue.Count == 0)
                    return;
                XmlNode node1 = XmlFileUtil.GetChildNode(xe, strTagName);
                this.Push(ref strTagName);

                Type type = vecListValue[0].GetType();
                vecListValue.Clear();


                XmlNode node2 = XmlFileUtil.firstChildElement(node1, strListTagName);
                while (node2 != null)
                {

                    XmlNode node3 = node2.FirstChild;
                    // Unlike the string overload, empty item elements are skipped, so the loaded
                    // list can be shorter than the number of item nodes.
                    if (node3 != null)
                    {
                        string strV = node3.InnerText;
                        object newvalue = ConvertManager.Convert(type, strV);


                        vecListValue.Add(newvalue);
                    }

                   
                    node2 = node2.NextSibling;
                    for (; node2 != null; node2 = node2.NextSibling)
                        if (node2.Name == strListTagName)
                            break;
                }
                this.Pop();
            }
        }


        public int GetSize()
        {
            XmlElement xe = this.GetCurrentNode();
            // Counts every child node of the current element, text and comment nodes included.
            return (xe == null) ? 0 : xe.ChildNodes.Count;
        }
        public bool Push(ref string strNodeName, int nIndex = -1)
        {
            XmlElement xe = this.GetCurrentNode();
            XmlNode subnode = null;

            if (this.IsSaving())
            {
                subnode = XmlFileUtil.GetChildNode(xe, strNodeName,nIndex);
            }
            else
            {

                // In load mode a non-negative nIndex selects by position among all children, and
                // strNodeName is then set to the name of the node found. An index out of range
                // pushes null and returns false.
                if (nIndex >= 0)
                {
                    XmlNodeList nodelist = xe.ChildNodes;
                    if (nodelist.Count > nIndex)
                    {
                        subnode = nodelist[nIndex];
                        strNodeName = subnode.Name;
                    }
                }
                else
                {
                    // GetChildNode creates a missing child even in load mode, so this branch finds
                    // a node and Push returns true.
                    subnode = XmlFileUtil.GetChildNode(xe, strNodeName, nIndex);
                }
            }

            m_nodeRoute.Push(subnode as XmlElement);
            return (subnode != null);
        }
        public void Pop()
        {

            // Every Push adds an entry, even one that returns false, so each Push needs exactly
            // one Pop.
            m_nodeRoute.Pop();
        }
        public bool IsSaving()
        {
            return m_bIsForSave;
        }
        public string GetTag()
        {

            XmlElement xe = this.GetCurrentNode();
            return (xe == null) ? "" : xe.Name;
        }
        public IApplication GetApp()
        {
            return pApp;
        }

        public string GetFileFullName()
        {
            return fileName;
        }

        public void Remove(string strTagName)
        {
            // Does nothing in load mode. In save mode a missing tag is first created by
            // GetChildNode and then removed, so nothing changes.
            if (!this.IsSaving())
                return;
            XmlElement xe = this.GetCurrentNode();
            XmlNode node = XmlFileUtil.GetChildNode(xe, strTagName);
            XmlFileUtil.RemoveChild(xe, node);
        }

        public bool FindChild(string strTagName)
        {
            XmlElement xe = this.GetCurrentNode();
            // Unlike Push, this never creates a node.
            XmlNode node = XmlFileUtil.FindChild(xe, strTagName);
            return (node != null);
        }

        public void Closed()
        {
            try
            {
                // In save mode the whole document is written here, to the stream opened in the
                // constructor. The finally block disposes the stream even if the save throws.
                if (m_bIsForSave)
                {
                    m_DomDoc.Save(fileStream);
                }
            }
            finally
            {
                fileStream?.Dispose();
            }
        }
    }
}
