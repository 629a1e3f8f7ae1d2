// Stand-in for Internet Explorer's browser object (SHDocVw.WebBrowserClass): navigates over HTTP
// with the navigation's headers and post data, raises BeforeNavigate2 and DocumentComplete and
// keeps the page as its Document.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using SHDocVw;

namespace ExplorerHost
{
	public class Browser : WebBrowserClass
	{
		private Control owner;
		private PageDocument document;
		private string locationUrl;

		public Browser(Control owner)
		{
			this.owner = owner;
		}

		public override object Document
		{
			get { return this.document; }
		}

		public override string LocationURL
		{
			get { return this.locationUrl; }
		}

		/// <summary>
		/// Fetches on a background thread, so the UI thread stays free for the calls the web
		/// profiler makes into the band during the request; the page completes on the UI thread.
		/// </summary>
		public override void Navigate2(ref object URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers)
		{
			if (!this.OnBeforeNavigate2(ref URL, ref Flags, ref TargetFrameName, ref PostData, ref Headers))
				return;

			string url = URL.ToString();
			string headers = Headers as string;
			byte[] postData = PostData as byte[];
			Thread thread = new Thread(delegate()
			{
				byte[] source = Fetch(url, headers, postData);
				try
				{
					this.owner.BeginInvoke(new MethodInvoker(delegate()
					{
						this.locationUrl = url;
						this.document = new PageDocument(url, source);
						this.OnDocumentComplete(url);
					}));
				}
				catch (InvalidOperationException)
				{
					// The window was closed before the page came: nothing is left to show it.
				}
			});
			thread.IsBackground = true;
			thread.Start();
		}

		/// <summary>
		/// Returns the response body, error pages included; a request that gets no response
		/// returns the error message as the page.
		/// </summary>
		public static byte[] Fetch(string url, string headers, byte[] postData)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
			if (headers != null)
			{
				foreach (string line in headers.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
					request.Headers.Add(line);
			}
			if (postData != null)
			{
				request.Method = "POST";
				request.ContentType = "application/x-www-form-urlencoded";
				using (Stream stream = request.GetRequestStream())
				{
					stream.Write(postData, 0, postData.Length);
				}
			}

			WebResponse response;
			try
			{
				response = request.GetResponse();
			}
			catch (WebException ex)
			{
				if (ex.Response == null)
					return Encoding.UTF8.GetBytes(ex.Message);
				response = ex.Response;
			}
			using (response)
			using (Stream stream = response.GetResponseStream())
			using (MemoryStream memory = new MemoryStream())
			{
				stream.CopyTo(memory);
				return memory.ToArray();
			}
		}
	}
}
