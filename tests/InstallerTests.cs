/*
 * Checks, through reflection on the installer's private members, that its handler lookup adds its
 * own httpHandlers entry ahead of an existing one in a temporary config file. Once that result is
 * saved, a second lookup must find the same entry again instead of adding another.
 */
using System.IO;
using System.Reflection;
using System.Xml;
using Xunit;

namespace Sylavel.ViewStateAnalyzer.Tests
{
	public class InstallerTests
	{
		[Fact]
		public void HandlerEntryIsAddedFirstAndReusedOnSecondInstall()
		{
			string config = Path.GetTempFileName();
			File.WriteAllText(config, "<configuration><system.web><httpHandlers><add path=\"*.aspx\" verb=\"*\" type=\"X\" /></httpHandlers></system.web></configuration>");
			Sylavel.ViewStateAnalyzer.VSAToolBand.Installer installer = new Sylavel.ViewStateAnalyzer.VSAToolBand.Installer();
			typeof(Sylavel.ViewStateAnalyzer.VSAToolBand.Installer).GetField("configFileName", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(installer, config);
			MethodInfo getHandlerElement = typeof(Sylavel.ViewStateAnalyzer.VSAToolBand.Installer).GetMethod("GetHandlerElement", BindingFlags.Instance | BindingFlags.NonPublic);

			((XmlElement) getHandlerElement.Invoke(installer, null)).OwnerDocument.Save(config);
			XmlElement element = (XmlElement) getHandlerElement.Invoke(installer, null);

			XmlNodeList handlers = element.ParentNode.SelectNodes("add");
			// One entry was already in the file and one was inserted; a third would mean the
			// second call added again rather than reusing the saved entry.
			Assert.Equal(2, handlers.Count);
			Assert.Same(element, handlers[0]);
			Assert.Equal(typeof(Sylavel.ViewStateAnalyzer.WebProfiler.VSAnalyzerHandler).AssemblyQualifiedName, element.GetAttribute("type"));
			File.Delete(config);
		}
	}
}
