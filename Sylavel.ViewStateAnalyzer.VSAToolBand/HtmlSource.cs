using System;
using System.IO;
using System.ComponentModel;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using mshtml;

namespace Sylavel.ViewStateAnalyzer.VSAToolBand
{
	public class HtmlSource : TabPageBase, ISearchable
	{
		private System.ComponentModel.IContainer components;
		private NumberedTextBoxUC source;
	
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.source = new NumberedTextBoxUC();
			this.SuspendLayout();
			// 
			// source
			// 
			this.source.Dock = System.Windows.Forms.DockStyle.Fill;
			this.source.Location = new System.Drawing.Point(0, 0);
			this.source.Name = "source";
			this.source.Size = new System.Drawing.Size(463, 145);
			this.source.TabIndex = 0;
			// 
			// HtmlSource
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6, 13);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.Controls.Add(this.source);
			this.Name = "HtmlSource";
			this.Size = new System.Drawing.Size(463, 145);
			this.ResumeLayout(false);

		}
		#endregion
		private string idRegex = @"(?i)ID\s*=""?({0})[""\s\>]?";
		private string tagRegex = @"(?i)\<\s*({0})[\s\>]?";
		/// <summary>
		/// Puts a backslash before |, (, ), \, [ and ], so "a(b)" becomes "a\(b\)". Other
		/// metacharacters such as . and * keep their regex meaning.
		/// </summary>
		private Regex replacerRegex = new Regex(@"(?<k>[\|\(\)\\\\[\]])");
		
		public HtmlSource (AnalyzerToolBand toolBand) : base(toolBand)
		{
			//
			// Required for Windows.Forms Class Composition Designer support
			//
			InitializeComponent();
		}

		public void SetDocument (IHTMLDocument2 document)
		{
			source.TextBox.Text = this.GetHtml((IPersistStreamInit)document);
			this.lastMatch = -1;
		}

		// Lettura attraverso stream
		private string GetHtml(IPersistStreamInit persistentStreamInit)
		{
			string sRet;

			try
			{
				using (MemoryStream stream = new MemoryStream())
				{
					ComStream comStream = new ComStream(stream);
					persistentStreamInit.Save(comStream, 0);
					stream.Flush();
					// Save leaves the stream at its end, so it is rewound before reading.
					stream.Position = 0;
					using (StreamReader sr = new StreamReader(stream))
					{
						sRet = sr.ReadToEnd();
					}
				}
			}
			catch (FileNotFoundException)
			{
				sRet = string.Empty;
			}
			return sRet;
		}

		private Regex lastRegex;
		private int lastMatch = -1;

		public void FindNew(Research research)
		{
			// Verifico il tipo di ricerca da effettuare
			string strRegex;

			// Ricerca per Id
			if (research.SearchType == SearchTypes.ByID)
				strRegex = String.Format(this.idRegex, research.Pattern);

			// Ricerca per tag HTML
			else if (research.SearchType == SearchTypes.ByTagName)
				strRegex = String.Format(this.tagRegex, research.Pattern);

			// Ricerca per testo libero
			else if (research.SearchType == SearchTypes.FreeText)
			{
				// Ricerca con espressioni con maschere
				strRegex = replacerRegex.Replace(research.Pattern, @"\${k}");
			}
			
			else
				return;


			this.lastMatch = -1;
			this.lastRegex = new Regex(strRegex, RegexOptions.IgnoreCase);
			this.FindNext();
		}

		public void FindNext() 
		{
			// Controllo che non sia finito il testo sorgente
			string source = this.source.TextBox.Text;
			if (source.Length > this.lastMatch)
			{
				// The search starts one past the previous match, so a match at 10 makes the next
				// search begin at 11; a new search (-1) begins at 0.
				Match m = this.lastRegex.Match(source, this.lastMatch + 1);
				
				// Risultato positivo
				if (m.Success) 
				{
					this.source.TextBox.Select(m.Index, m.Length);
					this.source.TextBox.Focus();
					this.lastMatch = m.Index;
					return;
				}
			}
			
			// No result
			ToolBand.ShowInfo("No others match found");
		}

		/// <summary>
		/// Each "\n" before the start shifts the selection left by one, and each "\n" inside the
		/// range shortens it by one. Example: start 10, end 20, with "\n" at 5 and 12, gives
		/// Select(9, 9).
		/// </summary>
		public void SelectSource (int startIndex, int endIndex)
		{
			// Contiamo quante righe ci sono in più per la selezione.
			Regex CRLFRegex = new Regex(@"\n");
			int blankChars = 0;
			// Capping at TextLength stops an end index past the text from throwing.
			Match matches = CRLFRegex.Match(source.TextBox.Text, 0, Math.Min(endIndex, source.TextBox.TextLength));
			while (matches.Success)
			{
				if (matches.Index < startIndex - blankChars)
				{
					blankChars++;
				}
				else if (matches.Index > endIndex - blankChars - 1)
				{
					break;
				}
				else
				{
					endIndex--;
				}
				matches = matches.NextMatch();
			}
			source.TextBox.Select(startIndex - blankChars, endIndex - startIndex);
		}
	}
	
	public delegate void ShowSourceEventHandler(object s, ShowSourceEventArgs e);
}
