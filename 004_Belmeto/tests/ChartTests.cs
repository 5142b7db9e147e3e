/*
 * Checks the Google bar chart against a loopback HttpListener and a recording image viewer. The
 * first test serves a PNG at the chart's BaseUri, swaps the static ImageViewerHelper.Default for a
 * viewer that keeps the bytes, and checks the request and the shown image. The second checks the
 * parameters Setup builds from series data. Calling OpenInImageViewer before Setup, or Setup
 * twice, is expected to throw NotSupportedException.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Belmeto.Data.Charts;
using Belmeto.Imaging;
using Xunit;

namespace Belmeto.Tests
{
    /// <summary>
    /// In the serial collection because the test changes the process-wide default viewer, which
    /// parallel tests would also see.
    /// </summary>
    [Collection(SerialCollection.Name)]
    public class ChartTests
    {
        /// <summary>Keeps what it was asked to show instead of opening a window.</summary>
        private class RecordingViewer : IImageViewer
        {
            public byte[] Shown;
            public ImageViewerBehavior Action;

            public bool SupportDeletedFile => true;

            public void ShowImage(string fileName, ImageViewerBehavior action = ImageViewerBehavior.Wait)
            {
                // The bytes are read before the file is deleted, because the chart asks for Delete
                // and the test compares the bytes afterwards.
                Shown = File.ReadAllBytes(fileName);
                Action = action;
                File.Delete(fileName);
            }
        }

        [Fact]
        public void OpenInImageViewerShowsTheImageFromBaseUri()
        {
            byte[] png;
            using (var bitmap = new Bitmap(3, 2))
            using (var ms = new MemoryStream())
            {
                bitmap.Save(ms, ImageFormat.Png);
                png = ms.ToArray();
            }
            // Binding to port 0 makes the system pick a free port, and the probe is stopped so
            // that HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            // Answers only the first request, sending the PNG, and yields that request's URL for
            // the assertions.
            var served = listener.GetContextAsync().ContinueWith(t =>
            {
                t.Result.Response.OutputStream.Write(png, 0, png.Length);
                t.Result.Response.Close();
                return t.Result.Request.Url;
            });
            var viewer = new RecordingViewer();
            var previous = ImageViewerHelper.Default;
            ImageViewerHelper.Default = viewer;
            try
            {
                var chart = new GoogleBarCharts(new ChartSimpleData<int> { { "a", 1 }, { "b", 2 } }) { BaseUri = new Uri($"http://127.0.0.1:{port}/chart") };
                Assert.Throws<NotSupportedException>(() => chart.OpenInImageViewer());
                chart.Setup();

                chart.OpenInImageViewer();

                Assert.True(served.Wait(5000));
                Assert.Equal("/chart", served.Result.AbsolutePath);
                // The labels come out in reverse order, b before a. The query is sent escaped, so
                // it is unescaped before the check.
                Assert.Contains("chxl=1:|b|a&", Uri.UnescapeDataString(served.Result.Query));
                Assert.Equal(png, viewer.Shown);
                Assert.True(viewer.Action.HasFlag(ImageViewerBehavior.Delete));
            }
            finally
            {
                ImageViewerHelper.Default = previous;
                listener.Close();
            }
        }

        [Fact]
        public void SeriesReverseAxisLabelsAndScaleEachRow()
        {
            var data = new ChartSeriesData<int>(new[] { "one", "two", "three" }) { new[] { 1, 4, 2 }, new[] { 2, 9, 3 } };
            var chart = new GoogleBarCharts(data) { BarType = GoogleBarChartType.Grouped };
            chart.Setup();

            Assert.Equal("1:|three|two|one|", chart.Params["chxl"]);
            // Each row is scaled to its own range: row 1,4,2 gives 0,4 and row 2,9,3 gives 0,9.
            Assert.Equal("0,4,0,9", chart.Params["chds"]);
            Assert.Equal("0,0,9|2,0,4", chart.Params["chxr"]);
            Assert.Equal("t:1,4,2|2,9,3", chart.Params["chd"]);
            Assert.Equal("bhg", chart.Params["cht"]);
            Assert.Contains("chds=0%2c4%2c0%2c9", chart.Uri.Query);
            Assert.Throws<NotSupportedException>(() => chart.Setup());
        }
    }
}
