/*
 * Runs the cleanup dialog against real registry keys, folders and shortcuts. Tests seed what the
 * product leaves behind next to another vendor's items, start the dialog's background worker the
 * way the OK button does, and then check what remains. Parallel runs are disabled for the assembly
 * because tests share the process working directory, machine-wide registry keys and the single log
 * writer. The constructor and Dispose swap the working directory for a fresh temp folder, so
 * relative folders and shortcuts land there. Private fields, the worker and the log flush are
 * reached through reflection.
 */
[assembly: Xunit.CollectionBehavior( DisableTestParallelization = true )]

namespace Welnemex.K3000UninstallCleanUpUtility.Tests
{
	using System;
	using System.ComponentModel;
	using System.IO;
	using System.Linq;
	using System.Reflection;
	using System.Windows.Forms;

	using Microsoft.Win32;

	using Xunit;

	/// <summary>
	/// Each test runs in a fresh working folder, where Mono resolves the Windows paths of the code,
	/// and clears the registry keys and folders that it seeded.
	/// </summary>
	public class MainDialogTests: IDisposable
	{
		private const String UserDataProducts = @"Software\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\";
		private const String ClassesProducts = @"Software\Classes\Installer\Products\";
		private const String AppPaths = @"Software\Microsoft\Windows\CurrentVersion\App Paths\Welnemex 3000.exe";
		private const String InstallDirectory = "Welnemex Educational Systems/Welnemex 3000";

		/// <summary>
		/// Classes root keys the product leaves; every run with default options is expected to
		/// remove them.
		/// </summary>
		private static readonly String[] ProductClassesKeys = { "k3bfile", "k3cfile", "kesfile" };
		/// <summary>
		/// Machine keys the cleaner must remove. SeedInstallation gives entry 0 an
		/// InstallProperties uninstall string, and it gives the last entry a Path value listing the
		/// install folders.
		/// </summary>
		private static readonly String[] ProductMachineKeys = {
			UserDataProducts + "29E0140C8F6377848A2D3F0FBCC598B9",
			ClassesProducts + "29E0140C8F6377848A2D3F0FBCC598B9",
			@"Software\Google\Chrome\NativeMessagingHosts\com.welnemexedu.k3000.readtheweb.2",
			@"Software\Mozilla\NativeMessagingHosts\com.welnemexedu.k3000.readtheweb.2",
			@"Software\DALNELIO",
			AppPaths
		};
		/// <summary>
		/// Keys of another product with the same layout. They must survive every run; entry 0 gets
		/// its own uninstall string.
		/// </summary>
		private static readonly String[] OtherMachineKeys = {
			UserDataProducts + "0000000000000000000000000000000A",
			ClassesProducts + "0000000000000000000000000000000A",
			@"Software\Mozilla\NativeMessagingHosts\org.example.other"
		};
		/// <summary>
		/// Absolute, unlike the other entries below, which resolve in the per-test working folder.
		/// </summary>
		private static readonly String CommonDataDirectory = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.CommonApplicationData ), "DALNELIO" );
		/// <summary>
		/// All of these are expected gone after a full run, the parent folders included.
		/// </summary>
		private static readonly String[] ProductDirectories = {
			InstallDirectory, "Welnemex Educational Systems/Shared", "Welnemex Educational Systems", "Programs/Welnemex Educational Systems", CommonDataDirectory
		};
		private static readonly String[] ProductFiles = { "Welnemex 3000.lnk", "Welnemex 3000 Output Audio.lnk", "Welnemex 3000 Pending Audio.lnk" };

		/// <summary>
		/// Captured before the constructor body changes the directory, so Dispose can restore it.
		/// </summary>
		private readonly String _previousDirectory = Environment.CurrentDirectory;

		public MainDialogTests()
		{
			Environment.CurrentDirectory = Directory.CreateDirectory( Path.Combine( Path.GetTempPath(), Path.GetRandomFileName() ) ).FullName;
		}

		public void Dispose()
		{
			// Passing false makes a missing key no error, so cleanup works whether the test seeded
			// a key or the cleaner already removed it.
			foreach ( var key in ProductClassesKeys )
			{
				Registry.ClassesRoot.DeleteSubKeyTree( key, false );
			}
			foreach ( var key in ProductMachineKeys.Concat( OtherMachineKeys ) )
			{
				Registry.LocalMachine.DeleteSubKeyTree( key, false );
			}
			if ( Directory.Exists( CommonDataDirectory ) )
			{
				Directory.Delete( CommonDataDirectory, true );
			}

			// The previous directory is restored before the temp folder is deleted, so the process
			// no longer works inside the folder being removed.
			var workingDirectory = Environment.CurrentDirectory;
			Environment.CurrentDirectory = this._previousDirectory;
			Directory.Delete( workingDirectory, true );
			// A later flush, such as the one at exit, then stays out of the project's folders.
			LogWriter.Instance.ConfigureLogger( Path.GetTempPath(), "K3Cleaner.Log" );
		}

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

		[Fact]
		public void RunRemovesWhatTheProductLeftBehindAndKeepsTheRest()
		{
			SeedInstallation();
			using ( var dialog = new MainDialog() )
			{
				// Cancelled is false when the worker ran to completion; the OK button then reads
				// &Done.
				Assert.False( RunCleaner( dialog, false ).Cancelled );
				Assert.Equal( "&Done", dialog.Controls["_okButton"].Text );
			}

			AssertInstallation( false );
		}

		[Fact]
		public void UncheckedOptionsKeepTheProgramFilesAndRegistrySettings()
		{
			SeedInstallation();
			using ( var dialog = new MainDialog() )
			{
				( (CheckBox) dialog.Controls["_removeProgramFilesCheckBox"] ).Checked = false;
				( (CheckBox) dialog.Controls["_removeRegistrySettingsCheckBox"] ).Checked = false;
				RunCleaner( dialog, false );
			}

			// With both options cleared, the class key still goes, while the machine key and the
			// install folder's data stay.
			Assert.Null( Registry.ClassesRoot.OpenSubKey( "k3bfile" ) );
			Assert.NotNull( Registry.LocalMachine.OpenSubKey( @"Software\DALNELIO" ) );
			Assert.True( File.Exists( InstallDirectory + "/data.bin" ) );
		}

		[Fact]
		public void DryRunLogsEachKeyAndDeletesNothing()
		{
			SeedInstallation();
			// The setting is read once per start, so the run gets a domain of its own with that
			// setting, as a restart of the utility would.
			var configuration = Path.GetFullPath( "DryRun.config" );
			File.WriteAllText( configuration, "<configuration><appSettings><add key=\"UseDryRunMode\" value=\"true\" /></appSettings></configuration>" );
			// The new domain shares the test's base directory, so it loads the same assemblies but
			// reads the dry-run config file.
			var domain = AppDomain.CreateDomain( "DryRun", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = configuration } );
			try
			{
				// Results come back as strings stored in the domain's data slots.
				domain.DoCallBack( RunInDryRunMode );
				Assert.EndsWith( " - DRY RUN MODE -", (String) domain.GetData( "Title" ) );
				// Both sides are lowercased, so the match ignores case.
				var log = ( (String) domain.GetData( "Log" ) ).ToLowerInvariant();
				foreach ( var key in ProductClassesKeys.Concat( ProductMachineKeys ) )
				{
					Assert.Contains( "deleting key " + key.ToLowerInvariant(), log );
				}
			}
			finally
			{
				// Unloading in finally keeps the domain from outliving a failed assertion.
				AppDomain.Unload( domain );
			}

			// A dry run must leave every seeded item in place.
			AssertInstallation( true );
		}

		[Fact]
		public void UserDataGoesOnlyWithTheOption()
		{
			// Six folders: three under each of two user profiles, each given a settings file
			// below.
			var userDirectories = (
				from user in new[] { "alice", "bob" }
				from subPath in new[] { @"AppData\Local\DALNELIO", @"AppData\Roaming\DALNELIO", @"Documents\DALNELIO" }
				select Path.Combine( @"c:\users\", user, subPath )
			).ToArray();
			foreach ( var directory in userDirectories )
			{
				File.WriteAllText( Path.Combine( Directory.CreateDirectory( directory ).FullName, "settings.xml" ), "<settings />" );
			}

			using ( var dialog = new MainDialog() )
			{
				// The first run leaves user data; the second removes all six folders.
				RunCleaner( dialog, false );
			}
			Assert.All( userDirectories, directory => Assert.True( Directory.Exists( directory ) ) );

			using ( var dialog = new MainDialog() )
			{
				RunCleaner( dialog, true );
			}
			Assert.All( userDirectories, directory => Assert.False( Directory.Exists( directory ) ) );
		}

		[Fact]
		public void CancelDuringRunLeavesFilesNotReachedAndEnablesStart()
		{
			// Only the App Paths key and the install folder are seeded for this test.
			SetValue( AppPaths, "Path", InstallDirectory );
			Directory.CreateDirectory( InstallDirectory );
			// Many files make the removal last long enough for the cancel click to land before
			// every file is gone.
			for ( var index = 0; index < 2000; index++ )
			{
				File.WriteAllText( Path.Combine( InstallDirectory, index + ".dat" ), String.Empty );
			}

			using ( var dialog = new MainDialog() )
			{
				// The dialog is shown, so its cancel button can be clicked through PerformClick.
				dialog.Show();
				var cancelButton = (Button) dialog.Controls["_cancelButton"];
				// Clicks cancel whenever the worker reports a file removal.
				Worker( dialog ).ProgressChanged += ( sender, e ) =>
				{
					if ( ( (String) e.UserState ).StartsWith( "Removing file" ) )
					{
						cancelButton.PerformClick();
					}
				};

				// After a cancel, some files remain, and OK is enabled again with the &Start
				// label.
				Assert.True( RunCleaner( dialog, false ).Cancelled );
				Assert.NotEmpty( Directory.GetFiles( InstallDirectory ) );
				Assert.True( dialog.Controls["_okButton"].Enabled );
				Assert.Equal( "&Start", dialog.Controls["_okButton"].Text );
			}
		}

		/// <summary>
		/// Runs inside the dry-run domain and passes the title and log text back through domain
		/// data.
		/// </summary>
		private static void RunInDryRunMode()
		{
			using ( var dialog = new MainDialog() )
			{
				RunCleaner( dialog, false );
				AppDomain.CurrentDomain.SetData( "Title", dialog.Text );
			}

			// The private flush writes the queued entries, so the file read next holds them all.
			typeof( LogWriter ).GetMethod( "FlushLog", BindingFlags.NonPublic | BindingFlags.Instance ).Invoke( LogWriter.Instance, null );
			AppDomain.CurrentDomain.SetData( "Log", File.ReadAllText( Path.Combine( ApplicationSettingsHelper.LogFileDirectory, "K3Cleaner_" + DateTime.Now.ToString( "yyyyMMdd" ) + ".Log" ) ) );
		}

		private static BackgroundWorker Worker( MainDialog dialog )
		{
			return (BackgroundWorker) typeof( MainDialog ).GetField( "_backgroundWorker", BindingFlags.NonPublic | BindingFlags.Instance ).GetValue( dialog );
		}

		/// <summary>
		/// Copies the options and starts the worker as _okButton_Click does once the user has
		/// confirmed, then pumps events until the run has completed.
		/// </summary>
		private static RunWorkerCompletedEventArgs RunCleaner( MainDialog dialog, Boolean removeUserData )
		{
			// Copies both checkbox states into the private option fields; user data comes from the
			// parameter instead of its checkbox.
			foreach ( var option in new[] { "ProgramFiles", "RegistrySettings" } )
			{
				typeof( MainDialog ).GetField( "_remove" + option, BindingFlags.NonPublic | BindingFlags.Instance ).SetValue( dialog, ( (CheckBox) dialog.Controls["_remove" + option + "CheckBox"] ).Checked );
			}
			typeof( MainDialog ).GetField( "_removeUserData", BindingFlags.NonPublic | BindingFlags.Instance ).SetValue( dialog, removeUserData );
			dialog.Controls["_okButton"].Enabled = false;
			RunWorkerCompletedEventArgs completed = null;
			// The handler is attached before the start, so the completion cannot be missed.
			Worker( dialog ).RunWorkerCompleted += ( sender, e ) => completed = e;
			Worker( dialog ).RunWorkerAsync();
			// Completion is delivered through the message loop, so the loop pumps events until it
			// arrives; it has no time limit.
			while ( null == completed )
			{
				Application.DoEvents();
			}

			return completed;
		}

		private static void SetValue( String key, String name, String value )
		{
			// CreateSubKey opens the key or creates it with any missing parents.
			using ( var registryKey = Registry.LocalMachine.CreateSubKey( key ) )
			{
				registryKey.SetValue( name, value );
			}
		}

		/// <summary>
		/// Leaves what a failed uninstall leaves behind, beside another product's keys, folder and
		/// shortcut.
		/// </summary>
		private static void SeedInstallation()
		{
			foreach ( var key in ProductClassesKeys )
			{
				// Each key only needs to exist, so its handle is closed at once.
				Registry.ClassesRoot.CreateSubKey( key ).Close();
			}
			foreach ( var key in ProductMachineKeys.Concat( OtherMachineKeys ) )
			{
				Registry.LocalMachine.CreateSubKey( key ).Close();
			}
			SetValue( ProductMachineKeys[0] + @"\InstallProperties", "UninstallString", "MsiExec.exe /X{c0410e92-36f8-4877-8ad2-f3f0cb5c899b}" );
			SetValue( OtherMachineKeys[0] + @"\InstallProperties", "UninstallString", "MsiExec.exe /X{11111111-2222-3333-4444-555555555555}" );
			// The Path value lists two folders, separated by a semicolon.
			SetValue( AppPaths, "Path", InstallDirectory + ";Welnemex Educational Systems/Shared" );

			// Creating each folder also creates its parents; every folder, the other vendor's
			// included, gets one data file.
			foreach ( var directory in ProductDirectories.Concat( new[] { "Other Vendor" } ) )
			{
				File.WriteAllText( Path.Combine( Directory.CreateDirectory( directory ).FullName, "data.bin" ), "data" );
			}
			// A read-only file in Shared checks that the run still removes that folder.
			File.SetAttributes( "Welnemex Educational Systems/Shared/data.bin", FileAttributes.ReadOnly );
			foreach ( var file in ProductFiles.Concat( new[] { "Other.lnk" } ) )
			{
				File.WriteAllText( file, "shortcut" );
			}
		}

		private static void AssertInstallation( Boolean present )
		{
			// When present is true, every product item must exist; when it is false, every product
			// item must be gone. The other vendor's items must exist either way.
			Assert.All( ProductClassesKeys, key => Assert.Equal( present, null != Registry.ClassesRoot.OpenSubKey( key ) ) );
			Assert.All( ProductMachineKeys, key => Assert.Equal( present, null != Registry.LocalMachine.OpenSubKey( key ) ) );
			Assert.All( ProductDirectories, directory => Assert.Equal( present, Directory.Exists( directory ) ) );
			Assert.All( ProductFiles, file => Assert.Equal( present, File.Exists( file ) ) );

			Assert.All( OtherMachineKeys, key => Assert.NotNull( Registry.LocalMachine.OpenSubKey( key ) ) );
			Assert.True( File.Exists( "Other Vendor/data.bin" ) );
			Assert.True( File.Exists( "Other.lnk" ) );
		}
	}
}
