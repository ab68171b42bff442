// Stand-in for Microsoft.Reporting.WinForms.ReportViewer (Microsoft Report Viewer), which no
// package registry here serves. It renders no report: on RefreshReport it shows, as text filling
// the control, what it was asked to render.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace Microsoft.Reporting.WinForms
{
    public enum ProcessingMode
    {
        Local,
        Remote
    }

    public sealed class ReportParameter
    {
        internal readonly string Name;
        internal readonly string Value;

        public ReportParameter(string name, string value)
        {
            Name = name;
            Value = value;
        }
    }

    public sealed class ServerReport
    {
        internal readonly List<ReportParameter> Parameters = new List<ReportParameter>();

        public Uri ReportServerUrl { get; set; }

        public string ReportPath { get; set; }

        public void SetParameters(IEnumerable<ReportParameter> parameters)
        {
            // Each call appends, so a parameter set twice is listed twice; the Report Viewer
            // control instead sets values by parameter name.
            Parameters.AddRange(parameters);
        }
    }

    public class ReportViewer : UserControl
    {
        private readonly TextBox rendered = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true };

        public ReportViewer()
        {
            Controls.Add(rendered);
        }

        public ProcessingMode ProcessingMode { get; set; }

        public ServerReport ServerReport { get; } = new ServerReport();

        public void RefreshReport()
        {
            var lines = new List<string>
            {
                "Report server: " + ServerReport.ReportServerUrl,
                "Report path: " + ServerReport.ReportPath
            };
            lines.AddRange(ServerReport.Parameters.Select(p => "Parameter " + p.Name + ": " + p.Value));
            lines.Add("Culture: " + CultureInfo.CurrentUICulture.Name);
            rendered.Text = string.Join(Environment.NewLine, lines);
        }
    }
}
