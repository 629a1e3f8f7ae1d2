// Stand-in for Internet Explorer: starts the host window on the address given on the command line.
using System;
using System.Windows.Forms;

namespace ExplorerHost
{
	public class Program
	{
		[STAThread]
		public static void Main(string[] args)
		{
			Application.Run(new ExplorerForm(args[0]));
		}
	}
}
