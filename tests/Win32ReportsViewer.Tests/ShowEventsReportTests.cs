/*
 * Runs ShowEventsReportImpl on its own STA thread, which Windows Forms dialogs need. A forms timer
 * on that thread waits for the dialog, records its title, the UI culture, the viewer and the first
 * child's text, then closes it so ShowDialog returns. The main thread joins the worker and checks
 * the captured values.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

using Microsoft.Reporting.WinForms;

using Win32ReportsViewer;

using Xunit;

public class ShowEventsReportTests
{
    [Fact]
    public unsafe void ShowEventsReportImplShowsTheDevicesEventsReportInAModalWindow()
    {
        string title = null, uiCulture = null, shown = null;
        ReportViewer viewer = null;
        Exception failure = null;
        var thread = new Thread(() =>
        {
            try
            {
                // A forms timer ticks on the message loop that ShowDialog runs, so the handler
                // runs on the dialog's own thread.
                var timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (sender, e) =>
                {
                    var form = Application.OpenForms.OfType<ReportingServicesForm>().SingleOrDefault();
                    // Ticks before the dialog exists return early, and the check repeats 100 ms
                    // later.
                    if (form == null)
                        return;
                    timer.Stop();
                    title = form.Text;
                    uiCulture = CultureInfo.CurrentUICulture.Name;
                    viewer = form.Controls.OfType<ReportViewer>().Single();
                    // The assertions below expect this text to list the report parameters and the
                    // culture.
                    shown = viewer.Controls[0].Text;
                    form.Close();
                };
                timer.Start();
                // The strings are pinned and passed as 16-bit character pointers. 1031 is the
                // culture identifier the test expects to become de-DE.
                fixed (char* url = "http://localhost:8080/ReportServer", permissionId = "7", device = "Reader 12", path = "/TokenReader/DeviceEvents", windowTitle = "Events of Reader 12")
                    Module1.ShowEventsReportImpl(1031, (ushort*) url, (ushort*) permissionId, (ushort*) device, (ushort*) path, (ushort*) windowTitle);
            }
            catch (Exception ex)
            {
                failure = ex;
            }
        });
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        // The 60-second limit makes a dialog that never closes fail the test instead of hanging
        // it.
        Assert.True(thread.Join(TimeSpan.FromSeconds(60)), "the report window did not close");
        // Any exception on the worker thread is stored in failure and reported here, because it
        // would not reach xUnit otherwise.
        Assert.Null(failure);
        Assert.Equal("Events of Reader 12", title);
        Assert.Equal("de-DE", uiCulture);
        Assert.Equal(ProcessingMode.Remote, viewer.ProcessingMode);
        Assert.Equal("http://localhost:8080/ReportServer", viewer.ServerReport.ReportServerUrl.ToString());
        Assert.Equal("/TokenReader/DeviceEvents", viewer.ServerReport.ReportPath);
        Assert.Contains("Parameter permissionId: 7", shown);
        Assert.Contains("Parameter device_name: Reader 12", shown);
        Assert.Contains("Culture: de-DE", shown);
    }
}
