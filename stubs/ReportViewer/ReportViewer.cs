// Stand-in for Microsoft.Reporting.WinForms (the ReportViewer control), which no package
// registry serves: only the members Report1 calls. RefreshReport shows the report as plain
// text: the fixed Textbox values of its Body, then each DataSet's name and rows.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace Microsoft.Reporting.WinForms
{
    public enum ZoomMode
    {
        FullPage
    }

    public enum DisplayMode
    {
        Normal,
        PrintLayout
    }

    public class RenderingCompleteEventArgs : EventArgs
    {
    }

    public delegate void RenderingCompleteEventHandler(object sender, RenderingCompleteEventArgs e);

    public class ReportDataSource
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }

    public class LocalReport
    {
        private string resource;
        private Assembly assembly;
        private string definition;

        public List<ReportDataSource> DataSources { get; } = new List<ReportDataSource>();

        // A manifest resource name of the assembly that sets it (Report1.exe).
        public string ReportEmbeddedResource
        {
            get { return resource; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                resource = value;
                assembly = Assembly.GetCallingAssembly();
                definition = null;
            }
        }

        public void LoadReportDefinition(TextReader reader)
        {
            definition = reader.ReadToEnd();
            resource = null;
        }

        /// <summary>
        /// Does nothing in this stub; the real LocalReport moves report evaluation into a sandboxed
        /// AppDomain.
        /// </summary>
        public void ExecuteReportInSandboxAppDomain()
        {
        }

        internal XmlDocument GetDefinition()
        {
            XmlDocument doc = new XmlDocument();
            if (definition != null)
            {
                doc.LoadXml(definition);
                return doc;
            }
            if (string.IsNullOrEmpty(resource))
                return null;
            using (Stream stream = assembly.GetManifestResourceStream(resource))
            {
                if (stream == null)
                    throw new FileNotFoundException("The report definition '" + resource + "' was not found.");
                doc.Load(stream);
            }
            return doc;
        }
    }

    public class ReportViewer : UserControl
    {
        private TextBox box = new TextBox();
        private LocalReport localReport = new LocalReport();

        public ReportViewer()
        {
            box.Multiline = true;
            box.ReadOnly = true;
            box.WordWrap = false;
            box.TabStop = false;
            box.ScrollBars = ScrollBars.Both;
            box.Dock = DockStyle.Fill;
            Controls.Add(box);
        }

        public event CancelEventHandler RenderingBegin;
        public event RenderingCompleteEventHandler RenderingComplete;

        public LocalReport LocalReport
        {
            get { return localReport; }
        }

        /// <summary>
        /// These settings are kept but change nothing in this stub, where the real viewer's zoom,
        /// prompts, buttons and progress display follow them.
        /// </summary>
        public ZoomMode ZoomMode { get; set; }
        public bool ShowCredentialPrompts { get; set; }
        public bool ShowDocumentMapButton { get; set; }
        public bool ShowFindControls { get; set; }
        public bool ShowProgress { get; set; }

        // The rendered report.
        public override string Text
        {
            get { return box.Text; }
            set { box.Text = value; }
        }

        public void Reset()
        {
            localReport = new LocalReport();
        }

        /// <summary>
        /// The mode is ignored in this stub, so a print layout is never shown, unlike the real
        /// control.
        /// </summary>
        public void SetDisplayMode(DisplayMode mode)
        {
        }

        // Renders on the control's thread: the views call it from a BackgroundWorker.
        public void RefreshReport()
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(RefreshReport));
                return;
            }
            // Setting Cancel in a RenderingBegin handler does not stop rendering in this stub, as
            // it does in the real viewer.
            if (RenderingBegin != null)
                RenderingBegin(this, new CancelEventArgs());
            try
            {
                Text = Render(localReport);
            }
            catch (Exception ex)
            {
                Text = ex.Message;
            }
            if (RenderingComplete != null)
                RenderingComplete(this, new RenderingCompleteEventArgs());
        }

        private static string Render(LocalReport report)
        {
            XmlDocument doc = report.GetDefinition();
            if (doc == null)
                return "";
            XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("x", doc.DocumentElement.NamespaceURI);
            StringBuilder sb = new StringBuilder();
            foreach (XmlNode value in doc.SelectNodes("//x:Body//x:Textbox/x:Value", ns))
            {
                if (!value.InnerText.StartsWith("="))
                    sb.Append(value.InnerText).Append("\r\n");
            }
            foreach (XmlNode set in doc.SelectNodes("//x:DataSets/x:DataSet", ns))
            {
                string name = set.Attributes["Name"].Value;
                ReportDataSource source = report.DataSources.Find(s => s.Name == name);
                if (source == null)
                    return "A data source instance has not been supplied for the data source '" + name + "'.";
                DataTable table = (DataTable)source.Value;
                List<string> columns = new List<string>();
                foreach (XmlNode field in set.SelectNodes("x:Fields/x:Field/x:DataField", ns))
                    columns.Add(field.InnerText);
                if (columns.Count == 0)
                {
                    foreach (DataColumn column in table.Columns)
                        columns.Add(column.ColumnName);
                }
                sb.Append("\r\n").Append(name).Append("\r\n").Append(string.Join("\t", columns)).Append("\r\n");
                foreach (DataRow row in table.Rows)
                {
                    string[] cells = new string[columns.Count];
                    for (int i = 0; i < cells.Length; i++)
                        cells[i] = table.Columns.Contains(columns[i]) ? row[columns[i]].ToString() : "#Error";
                    sb.Append(string.Join("\t", cells)).Append("\r\n");
                }
            }
            return sb.ToString();
        }
    }
}
