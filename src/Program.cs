/*
 * Starts the Windows Forms message loop on an STA thread, with the cleanup dialog as main form.
 */
namespace Welnemex.K3000UninstallCleanUpUtility
{
	using System;
	using System.Windows.Forms;

	internal static class Program
	{
		[STAThread]
		private static void Main()
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new MainDialog());
		}
	}
}
