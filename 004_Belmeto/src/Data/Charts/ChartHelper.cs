/*
 * Builds chart image URLs from chart data and opens them. GoogleCharts collects query parameters
 * in Params, which Setup fills once from the data, and rebuilds the URI from them on each access.
 * It can open the URI in the browser or download it to a temporary PNG for the image viewer; both
 * open methods require Setup first. GoogleBarCharts extends Setup with chart type, colour and a
 * fixed size.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;
using log4net;
using Belmeto.Imaging;

namespace Belmeto.Data.Charts
{
	public class GoogleBarCharts : GoogleCharts
	{
		public GoogleBarChartType BarType { get; set; } = GoogleBarChartType.Stacked;

		public string Color { get; set; } = "4d89f9,c6d9fd";

		public GoogleBarCharts(IChartData data) : base(data)
		{
		}

		protected Orientation Orientation { get; set; }

		public override void Setup()
		{
			base.Setup();

			// Takes the first letter of each enum name, lower-cased, so BarType Stacked
			// contributes "s". cht becomes "b" plus the orientation letter plus the bar letter.
			var kindOfBar     = this.BarType.ToString().Substring(0, 1).ToLowerInvariant();
			var kindOfOrient = this.Orientation.ToString().Substring(0, 1).ToLowerInvariant();

			// Indexer assignment replaces any earlier value, unlike the Add calls in the data's
			// Setup.
			this.Params["cht"] = $"b{kindOfOrient}{kindOfBar}";

			if (this.Color != null)
			{
				this.Params["chco"] = this.Color;
			}

			// The size is always written as "640x460".
			this.Params["chs"] = $"{640}x{460}";
		}
	}

	public abstract class GoogleCharts
	{
		private bool _setupCalled;

		protected GoogleCharts(IChartData data)
		{
			this.Data = data;
		}

		public Uri BaseUri { get; set; } = new Uri("https://chart.googleapis.com/chart");

		public IChartData Data { get; }

		public NameValueCollection Params { get; } = new NameValueCollection();

		/// <summary>
		/// Rebuilt from Params on every access, so changes made after Setup appear in the next URI.
		/// </summary>
		public Uri Uri => this.BuildUri();

		public void OpenInBrowser()
		{
			if (!this._setupCalled)
			{
				throw new NotSupportedException("Setup not yet called!");
			}

			Log.Debug(this.Uri);

			// UseShellExecute lets the system's default handler open the URL.
			Process.Start(new ProcessStartInfo(this.Uri.AbsoluteUri) { UseShellExecute = true });
		}

		public void OpenInImageViewer()
		{
			if (!this._setupCalled)
			{
				throw new NotSupportedException("Setup not yet called!");
			}

			Log.Debug(this.Uri);

			var webRequest = WebRequest.Create(this.Uri);
#pragma warning disable SEC0116 // Path Tampering Unvalidated File Path
			// GetTempFileName creates an empty file. The move renames it, and the assignment
			// inside the call updates path, so "x.tmp" becomes "x.tmp.png".
			var path = Path.GetTempFileName();
			File.Move(path, path = path + ".png");
#pragma warning restore SEC0116 // Path Tampering Unvalidated File Path
			try
			{
				// FileMode.Create truncates the empty renamed file before the download is copied
				// in.
				using (var fileStream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
				{
					using (var stream = webRequest.GetResponse().GetResponseStream())
					{
						stream.CopyTo(fileStream);
					}
				}

				ImageViewerHelper.Default.ShowImage(path, ImageViewerBehavior.Delete);
			}
			catch (Exception)
			{
				// On any failure the temporary file is deleted here and the exception rethrown.
				// After a successful hand-off the file is left to ImageViewerHelper.
				File.Delete(path);
				throw;
			}
		}

		public virtual void Setup()
		{
			if (this._setupCalled)
			{
				throw new NotSupportedException("Setup already called!");
			}

			this._setupCalled = true;
			// The flag is set before Data.Setup runs, so if that call throws, Setup cannot be
			// retried on this instance.
			this.Data.Setup(this.Params);
		}

		private static string ToQueryString(NameValueCollection nvc)
		{
			try
			{
				// Keys whose value is null or empty are skipped, and keys and values are
				// URL-encoded: chxt "x,y" becomes "chxt=x%2cy".
				return string.Join("&",
					nvc.AllKeys.Where(key => !string.IsNullOrEmpty(nvc[key]))
					   .Select(key => $"{HttpUtility.UrlEncode(key)}={HttpUtility.UrlEncode(nvc[key])}")
					   .ToArray());
			}
			catch (Exception ex)
			{
				User32.MessageBox(IntPtr.Zero, ex.Message, "Error", (int)(User32.MB.MB_OK | User32.MB.MB_ICONHAND));
				throw;
			}
		}

		private Uri BuildUri()
		{
			var uriBuilder = new UriBuilder(this.BaseUri)
			{
				Query = ToQueryString(this.Params)
			};

			return uriBuilder.Uri;
		}

		private static readonly ILog Log = LogManager.GetLogger("GoogleCharts");
	}
}
