// Stand-in for Mono.Xml.SecurityParser, which the .NET runtime lacks: LoadXml parses with System.Xml
// and ToXml returns the System.Security.SecurityElement tree.
using System.Security;
using System.Xml;

namespace Mono.Xml
{
    public class SecurityParser
    {
        private SecurityElement _root;

        public void LoadXml(string xml)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(xml);
            _root = Convert(document.DocumentElement);
        }

        public SecurityElement ToXml()
        {
            return _root;
        }

        private static SecurityElement Convert(XmlElement element)
        {
            SecurityElement result = new SecurityElement(element.Name);
            foreach (XmlAttribute attribute in element.Attributes)
            {
                result.AddAttribute(attribute.Name, SecurityElement.Escape(attribute.Value));
            }
            foreach (XmlNode node in element.ChildNodes)
            {
                if (node is XmlElement child)
                {
                    result.AddChild(Convert(child));
                }
                else if (node is XmlText || node is XmlCDataSection)
                {
                    result.Text = SecurityElement.Escape(node.Value.Trim());
                }
            }
            return result;
        }
    }
}
