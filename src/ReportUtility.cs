/*
 * Loads an XML report definition embedded in this assembly, replaces matching text in one named
 * textbox's value with a caller-supplied title, and returns the edited XML as a reader. The
 * shorter overload targets the textbox named "textbox1".
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;


namespace Report1 {
    public class ReportUtility {

        public static TextReader ModifyTitle(string title, string reportName) {
            return ModifyTitle(title, "textbox1", reportName);
        }

        public static TextReader ModifyTitle(string title, string nodeName, string reportName) {
            Stream reader = typeof(ReportUtility).Assembly.GetManifestResourceStream(reportName);
            XmlDocument doc = new XmlDocument();
            doc.Load(reader);
            reader.Close();

            XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
            // XPath cannot match elements in a default namespace without a prefix, so "x" is bound
            // to the root element's namespace.
            ns.AddNamespace("x", doc.DocumentElement.NamespaceURI);
            XmlNode valueNode = doc.SelectSingleNode(string.Format("//x:Textbox[@Name='{0}']/x:Value", nodeName), ns);
            // If no textbox has this name, the document is returned unchanged.
            if (valueNode != null) {
                string text = valueNode.InnerText;
                valueNode.InnerText = Regex.Replace(text, "(?:PC|W-iot)(?: Link)?", title);
            }

            return new StringReader(doc.OuterXml);

        }
    }
}
