/*
 * Registers the toolbar assembly and the mshtml interop assembly for COM when installation is
 * committed, and adds an httpHandlers entry for *.vsax to the web.config in the running runtime's
 * config directory. It then opens setup.html from the installed assembly's folder. Uninstall
 * unregisters both assemblies and removes that entry. Both paths clear the browser's cached
 * toolbar lists. Both also reload the config through GetHandlerElement, which finds or creates the
 * entry, so the caller must save the element's owner document to keep any change.
 */
using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;

namespace Sylavel.ViewStateAnalyzer.VSAToolBand {
	[RunInstaller(true)]
	public class Installer : System.Configuration.Install.Installer {

		private string configFileName;

		public Installer() {
			configFileName = Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), @"config\web.config");
		}

		public static void Main() {}

		#region Private Properties
		private System.Reflection.Assembly VSAAssembly {
			get { return typeof(AnalyzerToolBand).Assembly; }
		}

		private System.Reflection.Assembly MSHtml {
			get { return System.Reflection.Assembly.Load("Microsoft.mshtml, Version=7.0.3300.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a"); }
		}
		#endregion

		#region Private methods

		private XmlElement GetHandlerElement() {
			XmlDocument doc = new XmlDocument();
			// Keeps the file's existing formatting when the document is saved back.
			doc.PreserveWhitespace = true;
			doc.Load(configFileName);

			XmlElement root = (XmlElement) doc.SelectSingleNode("/configuration/system.web/httpHandlers");
			// The relative path matches only the first add element whose path is *.vsax.
			XmlElement element = (XmlElement) root.SelectSingleNode("add[@path = '*.vsax']");

			if (element == null)
			{
				element = doc.CreateElement("add");
				root.InsertBefore(element, root.FirstChild);
			}

			// These attributes are rewritten on an existing entry too, so its type always names
			// the currently installed handler assembly.
			element.SetAttribute("path", "*.vsax");
			element.SetAttribute("verb", "*");
			element.SetAttribute("type",typeof(ViewStateAnalyzer.WebProfiler.VSAnalyzerHandler).AssemblyQualifiedName);

			return element;
		}
		#endregion

		#region Public methods
		public override void Uninstall(System.Collections.IDictionary savedState) {
			try {
				base.Uninstall (savedState);
				RegistrationServices register = new RegistrationServices();
				register.UnregisterAssembly(VSAAssembly);
				register.UnregisterAssembly(MSHtml);
				this.InvalidateExplorerBarsList();

				// If no entry exists, one is created here and then removed at once, leaving the
				// file's content as it was.
				XmlElement element = this.GetHandlerElement();
				XmlDocument doc = element.OwnerDocument;
				element.ParentNode.RemoveChild(element);
				doc.Save(this.configFileName);
			} catch (Exception ex) {
				// Uninstall fails, so installutil does not report what is left behind as removed
				throw new InstallException(ex.Message, ex);
			}
		}

		protected override void OnCommitted(System.Collections.IDictionary savedState) {
			base.OnCommitted (savedState);
			RegistrationServices register = new RegistrationServices();

			register.RegisterAssembly(VSAAssembly, AssemblyRegistrationFlags.None);
			// Clears the lists after the toolbar assembly is registered.
			this.InvalidateExplorerBarsList();

			register.RegisterAssembly(MSHtml, AssemblyRegistrationFlags.None);

			XmlElement element = this.GetHandlerElement();
			element.OwnerDocument.Save(this.configFileName);

			// The assemblypath parameter holds the path of the assembly being installed.
			System.Diagnostics.Process.Start(Path.Combine(Path.GetDirectoryName(Context.Parameters["assemblypath"]), "setup.html"));
		}

		protected void InvalidateExplorerBarsList() {
			try {
				// If the Component Categories key is missing, OpenSubKey returns null, and the
				// exception that follows is caught and ignored by the empty catch below.
				using (Microsoft.Win32.RegistryKey openKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\Discardable\PostSetup\Component Categories", true))
				using (Microsoft.Win32.RegistryKey infoBandKey = openKey.OpenSubKey("{00021493-0000-0000-C000-000000000046}", true))
				using (Microsoft.Win32.RegistryKey commBandKey = openKey.OpenSubKey("{00021494-0000-0000-C000-000000000046}", true)) {
					// Deleting the cached Enum subkeys makes the browser rebuild its toolbar lists.
					// A missing category or a missing subkey (the false argument) is not an error.
					if (infoBandKey != null)
						infoBandKey.DeleteSubKey("Enum", false);
					if (commBandKey != null)
						commBandKey.DeleteSubKey("Enum", false);
				}
			} catch {
			}
		}

		#endregion
	}
}
