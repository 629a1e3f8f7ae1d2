// Stand-in for Internet Explorer's document object model (mshtml): a page parsed with
// HtmlAgilityPack that answers the members the tool band calls. Nothing is rendered.
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Text;
using HtmlAgilityPack;
using mshtml;
using Sylavel.ViewStateAnalyzer.VSAToolBand;

namespace ExplorerHost
{
	public class PageDocument : IHTMLDocument2, IHTMLDocument3, IPersistStreamInit
	{
		private string url;
		private byte[] source;
		private HtmlDocument html = new HtmlDocument();

		public PageDocument(string url, byte[] source)
		{
			this.url = url;
			this.source = source;
			this.html.LoadHtml(this.Text);
		}

		public string Text
		{
			// Always decodes as UTF-8, whatever charset the page declares, whereas Internet
			// Explorer follows the declared or sent charset.
			get { return Encoding.UTF8.GetString(this.source); }
		}

		public FramesCollection frames
		{
			get { return new PageFrames(this.url, this.html.DocumentNode.SelectNodes("//frame[@src]|//iframe[@src]")); }
		}

		public IHTMLElement createElement(string eTag)
		{
			return new PageElement(this.html.CreateElement(eTag));
		}

		public IHTMLElement getElementById(string v)
		{
			HtmlNode node = this.html.GetElementbyId(v);
			return node == null ? null : new PageElement(node);
		}

		/// <summary>
		/// Writes the page source through the stream as Internet Explorer does, from unmanaged memory.
		/// </summary>
		public void Save(IStream pstm, int fClearDirty)
		{
			IntPtr buffer = Marshal.AllocHGlobal(this.source.Length);
			try
			{
				Marshal.Copy(this.source, 0, buffer, this.source.Length);
				pstm.Write(buffer, this.source.Length);
			}
			finally
			{
				Marshal.FreeHGlobal(buffer);
			}
		}

		public void GetClassID(ref Guid pClassID)
		{
			throw new NotImplementedException();
		}

		public int IsDirty()
		{
			throw new NotImplementedException();
		}

		public void Load(IStream pstm)
		{
			throw new NotImplementedException();
		}

		public void GetSizeMax(long pcbSize)
		{
			throw new NotImplementedException();
		}

		public void InitNew()
		{
			throw new NotImplementedException();
		}
	}

	public class PageElement : IHTMLElement, IHTMLElement2
	{
		private HtmlNode node;
		private PageStyle style = new PageStyle();

		public PageElement(HtmlNode node)
		{
			this.node = node;
		}

		public object getAttribute(string strAttributeName, int lFlags)
		{
			return this.node.GetAttributeValue(strAttributeName, (string)null);
		}

		public string innerHTML
		{
			get { return this.node.InnerHtml; }
			set { this.node.InnerHtml = value; }
		}

		public object children
		{
			get { return new PageElementCollection(this.node); }
		}

		public string tagName
		{
			get { return this.node.Name.ToUpper(); }
		}

		/// <summary>
		/// Does nothing in this stub; Internet Explorer scrolls the element into view.
		/// </summary>
		public void scrollIntoView(object varargStart)
		{
		}

		public IHTMLStyle runtimeStyle
		{
			get { return this.style; }
		}
	}

	public class PageElementCollection : IHTMLElementCollection
	{
		private HtmlNode parent;

		public PageElementCollection(HtmlNode parent)
		{
			this.parent = parent;
		}

		public IEnumerator GetEnumerator()
		{
			ArrayList elements = new ArrayList();
			foreach (HtmlNode child in this.parent.ChildNodes)
			{
				if (child.NodeType == HtmlNodeType.Element)
					elements.Add(new PageElement(child));
			}
			return elements.GetEnumerator();
		}
	}

	/// <summary>
	/// Only stores cssText and zoom and draws nothing from them, unlike Internet Explorer, which
	/// restyles the rendered element.
	/// </summary>
	public class PageStyle : IHTMLStyle, IHTMLStyle3
	{
		private string _cssText;
		private object _zoom;

		public string cssText
		{
			get { return this._cssText; }
			set { this._cssText = value; }
		}

		public object zoom
		{
			get { return this._zoom; }
			set { this._zoom = value; }
		}
	}

	/// <summary>
	/// Each frame's page is fetched when the band asks for it; a frame on another protocol is
	/// refused as Internet Explorer refuses it.
	/// </summary>
	public class PageFrames : FramesCollection
	{
		private string url;
		private HtmlNodeCollection nodes;

		public PageFrames(string url, HtmlNodeCollection nodes)
		{
			this.url = url;
			this.nodes = nodes;
		}

		public int length
		{
			get { return this.nodes == null ? 0 : this.nodes.Count; }
		}

		public object item(ref object pvarIndex)
		{
			Uri page = new Uri(this.url);
			Uri src = new Uri(page, this.nodes[(int)pvarIndex].GetAttributeValue("src", string.Empty));
			// Only the scheme is compared here, so a frame on another host with the same scheme is
			// still read; Internet Explorer's same-origin rule compares host and port too.
			if (src.Scheme != page.Scheme)
				throw new UnauthorizedAccessException();
			return new PageWindow(new PageDocument(src.ToString(), Browser.Fetch(src.ToString(), null, null)));
		}
	}

	public class PageWindow : IHTMLWindow2
	{
		private IHTMLDocument2 _document;

		public PageWindow(IHTMLDocument2 document)
		{
			this._document = document;
		}

		public IHTMLDocument2 document
		{
			get { return this._document; }
		}
	}
}
