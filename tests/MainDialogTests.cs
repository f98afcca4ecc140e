namespace Welnemex.K3000UninstallCleanUpUtility.Tests
{
	using System.Windows.Forms;

	using Xunit;

	public class MainDialogTests
	{
		[Fact]
		public void NewDialogShowsInstructionsAndDefaultOptions()
		{
			using ( var dialog = new MainDialog() )
			{
				Assert.StartsWith( "Use for system clean up of Welnemex 3000", dialog.Controls["_instructionsTextBox"].Text );
				Assert.True( ( (CheckBox) dialog.Controls["_removeProgramFilesCheckBox"] ).Checked );
				Assert.True( ( (CheckBox) dialog.Controls["_removeRegistrySettingsCheckBox"] ).Checked );
				Assert.False( ( (CheckBox) dialog.Controls["_removeUserDataCheckBox"] ).Checked );
			}
		}
	}
}
