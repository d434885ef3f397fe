using System;
using System.Collections.Generic;
using System.Xml;

namespace JobOrderReader
{
    /// <summary>
    /// Reads the parameter elements of a workflow step's job order file.
    /// </summary>
    public class WFStepParameterReader
    {
        private XmlDocument m_document;

        /// <summary>
        /// Loads the job order file; returns false when it can't be read as XML.
        /// </summary>
        /// <param name="path">Path of the job order file</param>
        public bool Load(string path)
        {
            try
            {
                XmlDocument document = new XmlDocument();
                document.Load(path);
                m_document = document;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns, in document order, the attributes of each node element that has the attribute,
        /// as name/value pairs.
        /// </summary>
        public List<List<KeyValuePair<string, string>>> GetAllParametersWithAttribute(string node, string attribute)
        {
            List<List<KeyValuePair<string, string>>> parameters = new List<List<KeyValuePair<string, string>>>();
            foreach (XmlElement element in m_document.GetElementsByTagName(node))
            {
                if (element.HasAttribute(attribute))
                {
                    List<KeyValuePair<string, string>> attributes = new List<KeyValuePair<string, string>>();
                    foreach (XmlAttribute xmlAttribute in element.Attributes)
                    {
                        attributes.Add(new KeyValuePair<string, string>(xmlAttribute.Name, xmlAttribute.Value));
                    }
                    parameters.Add(attributes);
                }
            }
            return parameters;
        }

        /// <summary>
        /// Returns the values of the attribute on the node elements that have it, in document order.
        /// </summary>
        public List<string> GetAttributeValue(string node, string attribute)
        {
            List<string> values = new List<string>();
            foreach (XmlElement element in m_document.GetElementsByTagName(node))
            {
                if (element.HasAttribute(attribute))
                {
                    values.Add(element.GetAttribute(attribute));
                }
            }
            return values;
        }
    }
}
