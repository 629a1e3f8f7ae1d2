// Stand-in for Internet Explorer's mshtml interop assembly: the declarations the tool band
// compiles against, called members only. The Internet Explorer stand-in (stubs/ExplorerHost)
// implements them over a page parsed with HtmlAgilityPack.
using System.Collections;

namespace mshtml
{
	public interface IHTMLDocument2
	{
		FramesCollection frames { get; }
		IHTMLElement createElement(string eTag);
	}

	public interface IHTMLDocument3
	{
		IHTMLElement getElementById(string v);
	}

	public interface IHTMLElement
	{
		object getAttribute(string strAttributeName, int lFlags);
		string innerHTML { get; set; }
		object children { get; }
		string tagName { get; }
		void scrollIntoView(object varargStart);
	}

	public interface IHTMLElement2
	{
		IHTMLStyle runtimeStyle { get; }
	}

	public interface IHTMLStyle
	{
		string cssText { get; set; }
	}

	public interface IHTMLStyle3
	{
		object zoom { get; set; }
	}

	public interface IHTMLElementCollection : IEnumerable
	{
	}

	public interface IHTMLWindow2
	{
		IHTMLDocument2 document { get; }
	}

	public interface FramesCollection
	{
		int length { get; }
		object item(ref object pvarIndex);
	}
}
