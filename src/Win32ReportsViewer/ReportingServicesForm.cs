/*
 * Shows a report from a report server in a modal window. ShowReport sets the thread culture from a
 * numeric culture identifier and then opens the form. The form holds a ReportViewer in remote
 * mode, pointed at the given server URL and report path and given two parameters. The report is
 * fetched when the form loads.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;

using Microsoft.Reporting.WinForms;

namespace Win32ReportsViewer
{
    internal class ReportingServicesForm : Form
    {
        private readonly ReportViewer reportViewer;

        /// <summary>
        /// The constructor is private, so ShowReport is the only way the form is created.
        /// </summary>
        private ReportingServicesForm(string reportingServicesUrl, string permissionId, string deviceName, string reportPath, string windowTitle)
        {
            Text = windowTitle;
            Width = 1024;
            Height = 768;
            reportViewer = new ReportViewer { Dock = DockStyle.Fill, ProcessingMode = ProcessingMode.Remote };
            reportViewer.ServerReport.ReportServerUrl = new Uri(reportingServicesUrl);
            reportViewer.ServerReport.ReportPath = reportPath;
            reportViewer.ServerReport.SetParameters(new[]
            {
                new ReportParameter("permissionId", permissionId),
                new ReportParameter("device_name", deviceName)
            });
            Controls.Add(reportViewer);
            // RefreshReport is called on Load rather than in the constructor, so the report is
            // requested only when the window opens.
            Load += (sender, e) => reportViewer.RefreshReport();
        }

        internal static void ShowReport(uint iCulture, string reportingServicesUrl, string permissionId, string deviceName, string reportPath, string windowTitle)
        {
            // iCulture is a Windows culture identifier; the test passes 1031 and expects de-DE.
            // Both cultures are set before the form is built, and they stay set on the thread
            // after ShowReport returns.
            var culture = new CultureInfo((int) iCulture);
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
            // ShowDialog blocks until the window closes, and disposing the form then disposes the
            // viewer it holds.
            using (var form = new ReportingServicesForm(reportingServicesUrl, permissionId, deviceName, reportPath, windowTitle))
                form.ShowDialog();
        }
    }
}
