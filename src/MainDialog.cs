/*
 * Removes what a Welnemex 3000 uninstall can leave behind, driven from a dialog: file
 * associations, installer registrations, browser native-messaging keys, shortcuts, application
 * registry settings, program directories and, optionally, per-user data. The OK handler copies the
 * checkbox states into fields and starts a BackgroundWorker. Its RunCleaner calls the removal
 * steps in a fixed order on the worker thread. Steps send text through ReportProgress: progress 0
 * is shown in the dialog and logged, and any positive value is only logged. Cancellation is
 * checked between items and recorded through the stored DoWorkEventArgs. In dry-run mode the
 * registry and file deletions are skipped, but key and directory names are still reported.
 */
namespace Welnemex.K3000UninstallCleanUpUtility
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.IO;
	using System.Security.Principal;
	using System.Threading;
	using System.Windows.Forms;

	using Microsoft.Win32;

	public partial class MainDialog: Form
	{
		/// <summary>
		/// One logger shared by every instance. The constructor points it at the configured log
		/// directory.
		/// </summary>
		private static LogWriter logWriter = LogWriter.Instance;
		/// <summary>
		/// Replaces the designer placeholder text at startup. The text box is cleared again when
		/// cleaning starts, so progress lines do not follow it.
		/// </summary>
		private static readonly String INSTRUCTIONS = String.Format( "Use for system clean up of Welnemex 3000 after an application uninstall that has errors or a failure.{0}{0}Always attempt to uninstall Welnemex 3000 using the application uninstall before using this utility.", Environment.NewLine );
		/// <summary>
		/// Used only when no App Paths entry in either registry view yields a directory. The
		/// non-x86 location is derived from it by removing " (x86)".
		/// </summary>
		private static readonly String DEFAULTK3000INSTALLDIRECTORYX86 = @"C:\Program Files (x86)\Welnemex Educational Systems\Welnemex 3000";

		/// <summary>
		/// These are the Product IDs the installer has provided so we can know for certain that the product has been
		/// installed.
		/// </summary>
		private static String[] K3000ProductCodes =
		{
			"{C0410E92-36F8-4877-8AD2-F3F0CB5C899B}",
			"{0C940ADE-A8B7-4116-ADE2-ABEA95A5BB5B}",
			"{DEC5EB34-083D-47FF-B9D0-813CC4634E80}",
			"{B66BF8FD-4E4D-41B3-9AE6-CA8E725210CF}"
		};


		/// <summary>
		/// Set once the user confirms the start, after which the OK button closes the dialog.
		/// Cancelling while the worker runs clears it so the cleanup can be started again.
		/// </summary>
		private Boolean _cleanupProcessTriggered;
		/// <summary>
		/// These three flags are snapshots of the checkboxes taken on the UI thread when cleaning
		/// starts. Each removal step reads its flag to decide whether it runs.
		/// </summary>
		private Boolean _removeProgramFiles;
		private Boolean _removeRegistrySettings;
		private Boolean _removeUserData;
		/// <summary>
		/// False in dry-run mode. It gates the registry and file deletions in the removal steps,
		/// while their progress messages still go out.
		/// </summary>
		private Boolean _causeDestruction;
		/// <summary>
		/// Depth of nested retries in DeleteDirectoryRecursively. Each caught IO or access
		/// exception increments it, and each retry decrements it as it unwinds, so it limits
		/// consecutive retries across the recursion.
		/// </summary>
		private int _directoryDeleteDelays;


		/// <summary>
		/// A simple background worker to allow for asynchronous updates to the user.
		/// </summary>
		private BackgroundWorker _backgroundWorker;

		/// <summary>
		/// A holder for the events args from a do work event so we can check to see
		/// if the worker has been canceled.
		/// </summary>
		private DoWorkEventArgs _doWorkEventArgs;


		/// <summary>
		/// The administrator check.
		/// </summary>
		private static Boolean IsRunningAsAdministrator
		{
			// Checks the role of the current process identity. The result only adds a warning to
			// the dialog text and never blocks the cleanup.
			get
			{
				// Get current Windows user
				var windowsIdentity = WindowsIdentity.GetCurrent();

				// Get current Windows user principal
				var windowsPrincipal = new WindowsPrincipal( windowsIdentity );

				// Return TRUE if user is in role "Administrator"
				return windowsPrincipal.IsInRole( WindowsBuiltInRole.Administrator );
			}
		}


		public MainDialog()
		{
			this.InitializeComponent();
			// The designer label is OK. The button reads Start before the run and WorkCompleted
			// later sets it to Done.
			this._okButton.Text = "&Start";

			// Setting Checked raises CheckedChanged, so these defaults already pass through
			// OptionControl_CheckChanged. User data stays unchecked unless the user confirms it.
			this._removeProgramFilesCheckBox.Checked = true;
			this._removeRegistrySettingsCheckBox.Checked = true;

			this._instructionsTextBox.Text = INSTRUCTIONS;
			// Only a warning. Without the rights, the registry and file deletions later throw, and
			// RunCleaner reports that.
			if ( !MainDialog.IsRunningAsAdministrator )
			{
				this._instructionsTextBox.AppendText( String.Format( "{0}{0}WARNING:{0}This utility must be run with Administrator rights.{0}It is NOT running with the required rights and therefore will not be able to complete.", Environment.NewLine ) );
			}

			// RunCleaner relies on both settings: the steps poll CancellationPending and send
			// messages through ReportProgress.
			this._backgroundWorker = new BackgroundWorker();
			this._backgroundWorker.WorkerSupportsCancellation = true;
			this._backgroundWorker.WorkerReportsProgress = true;

			this._backgroundWorker.DoWork += new DoWorkEventHandler( this.RunCleaner );
			this._backgroundWorker.ProgressChanged += new ProgressChangedEventHandler( this.WorkerProgressChanged );
			this._backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler( this.WorkCompleted );

			// Read once per dialog. The title marks dry-run mode so the user can tell nothing will
			// be deleted.
			this._causeDestruction = !ApplicationSettingsHelper.UseDryRunMode;
			if ( !this._causeDestruction )
			{
				this.Text = this.Text + " - DRY RUN MODE -";
			}

			MainDialog.logWriter.ConfigureLogger( ApplicationSettingsHelper.LogFileDirectory, "K3Cleaner.Log" );
		}


		/// <summary>
		/// Deletes every file after resetting its attributes to Normal, then recurses into each
		/// subdirectory, then removes the now-empty directory non-recursively. Files and
		/// subdirectories are listed before the try, so a failure while listing reaches the caller.
		/// Every report uses progress 50, so these messages go only to the log.
		/// </summary>
		public void DeleteDirectoryRecursively( String targetDir )
		{
			this._backgroundWorker.ReportProgress( 50, "Request to remove target " + targetDir );

			var moreFiles = Directory.GetFiles( targetDir );
			var moreDirectories = Directory.GetDirectories( targetDir );
			try
			{
				foreach ( var file in moreFiles )
				{
					if ( this._backgroundWorker.CancellationPending )
					{
						this._doWorkEventArgs.Cancel = true;
						return;
					}

					this._backgroundWorker.ReportProgress( 50, "Removing file " + file );
					// A read-only attribute would make File.Delete fail, so attributes are cleared
					// first.
					File.SetAttributes( file, FileAttributes.Normal );
					File.Delete( file );
				}

				foreach ( var directory in moreDirectories )
				{
					if ( this._backgroundWorker.CancellationPending )
					{
						this._doWorkEventArgs.Cancel = true;
						return;
					}

					this.DeleteDirectoryRecursively( directory );
				}

				// The non-recursive delete succeeds only when the loops above emptied the
				// directory. Otherwise its IOException goes to the retry path below.
				if ( Directory.Exists( targetDir ) )
				{
					this._backgroundWorker.ReportProgress( 50, "Removing Directory " + targetDir );
					Directory.Delete( targetDir, false );
				}
			}
			catch ( Exception ex ) when ( ex is IOException || ex is UnauthorizedAccessException)
			{
				// The whole deletion of targetDir restarts after a 20 ms sleep. With six failures
				// in a row the counter runs 1 to 6. At 6 the error is logged and the call returns
				// without throwing, so at most five retries happen and the directory may stay in
				// place.
				_directoryDeleteDelays++;

				MainDialog.logWriter.WriteToLog( LogWriter.LogEventType.DEBUG, "Exception thrown: {0} - {1} : Trying delay number {2}",
					ex.GetType().ToString(), ex.Message, this._directoryDeleteDelays
				);

				if ( this._directoryDeleteDelays > 5 )
				{
					MainDialog.logWriter.WriteToLog(LogWriter.LogEventType.ERROR, "Directory delete delay went over limit ({0}) attempting to remove {1}", this._directoryDeleteDelays, targetDir);
					MainDialog.logWriter.WriteToLog(LogWriter.LogEventType.ERROR, "This might be caused by FineReader fonts being held by the System.");
					// Undoes this call's own increment, because the retry below is skipped.
					this._directoryDeleteDelays--;
					return;
				}

				Thread.Sleep( 20 );
				if ( this._backgroundWorker.CancellationPending )
				{
					this._doWorkEventArgs.Cancel = true;
					this._directoryDeleteDelays--;
					return;
				}
				// Starts over from the beginning. Files removed on earlier passes are no longer
				// listed.
				this.DeleteDirectoryRecursively( targetDir );
				this._directoryDeleteDelays--;
			}
		}


		/// <summary>
		/// Runs on the UI thread through WorkerProgressChanged. A null or empty message is ignored
		/// entirely. Any other message is always logged, and logOnly only decides whether it is
		/// also shown in the text box.
		/// </summary>
		private void DisplayUserMessage(String message, Boolean logOnly = false)
		{
			if ( String.IsNullOrEmpty( message ) )
			{
				return;
			}

			if ( !logOnly )
			{
				this._instructionsTextBox.AppendText( message + Environment.NewLine );
				this._instructionsTextBox.ScrollToCaret();
			}

			MainDialog.logWriter.WriteToLog( LogWriter.LogEventType.DEBUG, message );
		}


		/// <summary>
		/// A null argument returns without closing anything. Otherwise baseKey is closed on every
		/// path, including cancellation, so callers must pass a key they do not reuse.
		/// DeleteSubKeyTree with false treats a missing key as a no-op, so repeated runs and names
		/// listed twice do not throw.
		/// </summary>
		private void RemoveKeysFromRegistryBaseKey( RegistryKey baseKey, IEnumerable<String> keys )
		{
			if ( null == baseKey || null == keys )
			{
				return;
			}

			foreach ( var key in keys )
			{
				if ( this._backgroundWorker.CancellationPending )
				{
					this._doWorkEventArgs.Cancel = true;
					baseKey.Close();
					return;
				}

				MainDialog.logWriter.WriteToLog( LogWriter.LogEventType.INFO, "Deleting key " + key );
				if ( this._causeDestruction )
				{
					baseKey.DeleteSubKeyTree( key, false );
				}
			}

			baseKey.Close();
		}


		/// <summary>
		/// Returns at once for a null, empty or nonexistent directory. Progress 0 shows the name in
		/// the dialog even in dry-run mode. The full path is resolved before the recursive delete.
		/// </summary>
		private void RemoveDirectory(String directoryName)
		{
			if ( String.IsNullOrEmpty( directoryName ) )
			{
				return;
			}

			if ( !Directory.Exists( directoryName ) )
			{
				return;
			}

			if ( this._backgroundWorker.CancellationPending )
			{
				this._doWorkEventArgs.Cancel = true;
				return;
			}

			this._backgroundWorker.ReportProgress( 0, "Removing directory " + directoryName );
			if ( this._causeDestruction )
			{
				this.DeleteDirectoryRecursively( Path.GetFullPath( directoryName ) );
			}
		}


		private List<String> GatherAllUserK3000Directories()
		{
			List<String> subPaths = new List<String>() {
				"AppData\\Local\\DALNELIO",
				"AppData\\Roaming\\DALNELIO",
				"Documents\\DALNELIO",
			};


			List<String> paths = new List<String>();
			foreach(var userProfile in Directory.EnumerateDirectories("c:\\users\\")) {
				foreach ( var subPath in subPaths )
				{
					var k3Directory = Path.Combine( userProfile, subPath );
					if ( Directory.Exists( k3Directory ) )
					{
						paths.Add( k3Directory );
					}
				}
			}

			return paths;
		}


		/// <summary>
		/// Attempts to gather installation directories that this version of Welnemex 3000 can use.
		/// </summary>
		/// <param name="baseKey">The base key from which the values should be read.</param>
		/// <param name="targets">The supplied list of targets to be modified.</param>
		private void GatherApplicationDirectories(RegistryKey baseKey, ref HashSet<String> targets)
		{
			// A null key returns without adding targets or closing anything.
			if ( null == baseKey )
			{
				return;
			}

			// Gather the installation path of the application from the app path registry as this could be user defined.
			var k3AppPaths = baseKey.OpenSubKey( @"Software\Microsoft\Windows\CurrentVersion\App Paths\Welnemex 3000.exe" );
			// The Path value may hold several directories separated by semicolons. Each piece is
			// added as is, and the HashSet drops duplicates.
			if ( null != k3AppPaths )
			{
				var paths = k3AppPaths.GetValue( "Path" ) as String;
				if ( null != paths && !String.IsNullOrEmpty( paths ) )
				{
					foreach ( var path in paths.Split( new char[] { ';' } ) )
					{
						targets.Add( path );
					}
				}
				k3AppPaths.Close();
			}

			// Add the root path of the application since this could be the user defined K3000 installation directory.
			// Otherwise we would have not found it.
			var rootK3000InstallationDirectory = String.Empty;
			// Trims each path to end at the vendor folder so the whole vendor folder is removed
			// too. Example: "D:\Apps\Welnemex Educational Systems\Welnemex 3000" gives
			// "D:\Apps\Welnemex Educational Systems". When several paths match, only the last one
			// wins.
			foreach ( var path in targets )
			{
				// Search backwards for the highest product defined within the directory.  Ensure its not within
				// another vendors space.
				var vendorIndex = path.IndexOf( "Welnemex Educational Systems" );
				// Paths outside the vendor folder add no root directory.
				if ( vendorIndex < 0 )
				{
					continue;
				}

				var targetItem = path.Substring( 0, vendorIndex + "Welnemex Educational Systems".Length );
				if ( !targetItem.Equals( rootK3000InstallationDirectory ) )
				{
					rootK3000InstallationDirectory = targetItem;
				}
			}

			// The trimmed vendor folder is removed in addition to the product directories found
			// above.
			if ( !String.IsNullOrEmpty( rootK3000InstallationDirectory ) )
			{
				targets.Add( rootK3000InstallationDirectory );
			}

			// Closes the key passed in by the caller, which is why
			// RemoveApplicationDirectoriesAndFiles opens a fresh base key for each call.
			baseKey.Close();

			MainDialog.logWriter.WriteToLog(LogWriter.LogEventType.DEBUG, "There were {0} target directories found.", targets.Count);
			// The count covers the whole shared set, including targets from an earlier call. The
			// fallback therefore runs only while the set is still empty, and once it adds a
			// directory the later call skips it.
			if ( targets.Count == 0 )
			{
				MainDialog.logWriter.WriteToLog(
					LogWriter.LogEventType.DEBUG, "Since no application directories found via the App Paths registry key we will try the default application path."
				);

				// If there is nothing in the target, but we have a directory die a safeguard to
				// ensure we catch it.
				if ( Directory.Exists( MainDialog.DEFAULTK3000INSTALLDIRECTORYX86 ) )
				{
					targets.Add( MainDialog.DEFAULTK3000INSTALLDIRECTORYX86 );
				}

				// Also check to see if the software is in the correct location even though it has this 32 bit registry entry.
				var altLocation = MainDialog.DEFAULTK3000INSTALLDIRECTORYX86.Replace( " (x86)", String.Empty );
				if ( Directory.Exists( altLocation ) )
				{
					targets.Add( altLocation );
				}
			}
		}


		/// <summary>
		/// Gathers the install registrations for the K3 product so that we can remove the registry
		/// entries.
		/// </summary>
		/// <returns>A list of registry entries to delete.</returns>
		private List<String> GatherK3000InstallerRegistrationEntries()
		{
			// Targeted values to remove with DeleteSubKeyTree
			// HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Product\{DEC5EB34-083D-47FF-B9D0-813CC4634E80}
			// HKEY_LOCAL_MACHINE\SOFTWARE\Classes\Installer\Products
			var keys = new List<String>();

			// Uses the 64-bit view so the Windows Installer user data is read without WOW64
			// redirection.
			var hklmBaseKey = RegistryKey.OpenBaseKey( RegistryHive.LocalMachine ,RegistryView.Registry64 );
			var userDataKey = hklmBaseKey.OpenSubKey( @"Software\Microsoft\Windows\CurrentVersion\Installer\UserData" );
			if ( null != userDataKey )
			{
				// Walks each user SID under UserData and each product under its Products key. A
				// product matches when its UninstallString, upper-cased, contains one of the known
				// product codes. For example, an UninstallString ending in
				// /X{DEC5EB34-083D-47FF-B9D0-813CC4634E80} matches the third code.
				foreach ( var user in userDataKey.GetSubKeyNames() )
				{
					var userProductsKey = userDataKey.OpenSubKey( user + "\\Products" );
					if ( null != userProductsKey )
					{
						foreach ( var productKey in userProductsKey.GetSubKeyNames() )
						{
							var installPropertiesKey = userProductsKey.OpenSubKey( productKey + "\\InstallProperties" );
							if ( null != installPropertiesKey )
							{
								var uninstallString = installPropertiesKey.GetValue("UninstallString") as String;
								installPropertiesKey.Close();

								// Check to see if the uninstall string equals the application
								if ( null != uninstallString && !String.IsNullOrEmpty(uninstallString) )
								{
									foreach ( var productCode in K3000ProductCodes )
									{
										// if so remove the registry key in user data.
										if ( uninstallString.ToUpper().Contains( productCode ) )
										{
											// Name begins with "HKEY_LOCAL_MACHINE\". Removing
											// that prefix gives a path relative to the HKLM base
											// key that RemoveKeysFromRegistryBaseKey deletes from.
											keys.Add( (userProductsKey.Name + "\\" + productKey).Remove( 0, @"HKEY_LOCAL_MACHINE\".Length ) );
											// The same product key name is used under
											// Classes\Installer\Products. It goes under
											// WOW6432Node when the user data key came from that
											// node, and under Software otherwise.
											keys.Add( String.Format( @"{0}\Classes\Installer\Products\{1}", userProductsKey.Name.Contains("WOW6432Node") ? "WOW6432Node" : "Software", productKey ) );
										}
									}
								}
							}
						}
						userProductsKey.Close();
					}
				}
				userDataKey.Close();
			}
			hklmBaseKey.Close();

			return keys;
		}


		/// <summary>
		/// Runs whatever the checkboxes say. Gathering and deleting use the same 64-bit view, so
		/// the relative paths line up.
		/// </summary>
		private void RemoveK3000InstallerRegistryEntries()
		{
			this._backgroundWorker.ReportProgress( 0, "Removing the K3000 installer registry settings ... " );
			var installRegistrationEntries = this.GatherK3000InstallerRegistrationEntries();

			var hklmBaseKey = RegistryKey.OpenBaseKey( RegistryHive.LocalMachine, RegistryView.Registry64 );
			this.RemoveKeysFromRegistryBaseKey( hklmBaseKey, installRegistrationEntries );
		}


		/// <summary>
		/// Uses the 32-bit view, so on 64-bit Windows Software\DALNELIO is resolved through
		/// WOW6432Node.
		/// </summary>
		private void RemoveK3000ApplicationRegistrySettings()
		{
			if ( !this._removeRegistrySettings )
			{
				return;
			}

			this._backgroundWorker.ReportProgress( 0, "Removing the K3000 application registry settings ... " );

			var hklmBaseKey = RegistryKey.OpenBaseKey( RegistryHive.LocalMachine, RegistryView.Registry32 );
			this.RemoveKeysFromRegistryBaseKey( hklmBaseKey, new String[] { @"Software\DALNELIO" } );
		}


		/// <summary>
		/// Removes the Chrome and Firefox native messaging host registrations, whatever the
		/// checkboxes say.
		/// </summary>
		private void RemoveK3ReadTheWebRegistrySettings()
		{
			this._backgroundWorker.ReportProgress( 0, "Removing Read The Web registry settings ... " );

			var targetKeys = new String[] {
				@"Software\Google\Chrome\NativeMessagingHosts\com.welnemexedu.k3000.readtheweb.2",
				@"Software\Mozilla\NativeMessagingHosts\com.welnemexedu.k3000.readtheweb.2"
			};

			var hklmBaseKey = RegistryKey.OpenBaseKey( RegistryHive.LocalMachine, RegistryView.Registry64 );
			this.RemoveKeysFromRegistryBaseKey( hklmBaseKey, targetKeys );
		}


		/// <summary>
		/// Removes the listed names first from HKEY_CLASSES_ROOT, then from HKLM Software\Classes
		/// in the 64-bit view. Names already gone are no-ops in RemoveKeysFromRegistryBaseKey.
		/// </summary>
		private void RemoveK3000FileAssociations()
		{
			this._backgroundWorker.ReportProgress( 0, "Removing K3000 file associations ... " );

			var targetKeys = new String[] {
				"k3bfile",
				"k3cfile",
				"k3cfile",
				"kesfile"
			};

			this.RemoveKeysFromRegistryBaseKey( Registry.ClassesRoot, targetKeys );
			var hklmBaseKey = RegistryKey.OpenBaseKey( RegistryHive.LocalMachine, RegistryView.Registry64 );
			this.RemoveKeysFromRegistryBaseKey( hklmBaseKey, Array.ConvertAll( targetKeys, key => @"Software\Classes\" + key ) );
		}


		/// <summary>
		/// Removes the existing per-user folders one at a time and stops after the first one that
		/// leaves a cancellation pending.
		/// </summary>
		private void RemoveUserData()
		{
			if ( !this._removeUserData )
			{
				return;
			}

			var directoriesToClean = this.GatherAllUserK3000Directories();
			this._backgroundWorker.ReportProgress( 0, "Removing User Data ... " );

			foreach ( var target in directoriesToClean )
			{
				this.RemoveDirectory( target);
				if ( this._backgroundWorker.CancellationPending )
				{
					this._doWorkEventArgs.Cancel = true;
					return;
				}
			}
		}


		/// <summary>
		/// Runs regardless of the checkboxes. In dry-run mode it only reports its header message.
		/// </summary>
		private void RemoveDesktopShortcuts()
		{
			this._backgroundWorker.ReportProgress( 0, "Removing desktop shortcuts ... " );
			var shortcutsToRemove = new String[] {
				"Welnemex 3000 Output Audio.lnk",
				"Welnemex 3000 Pending Audio.lnk",
				"Welnemex 3000.lnk"
			};

			var programsDirectory = Environment.GetFolderPath( Environment.SpecialFolder.CommonStartMenu );
			var desktopDirectory = Environment.GetFolderPath( Environment.SpecialFolder.CommonDesktopDirectory );
			var targetLocation = String.Empty;

			if ( this._causeDestruction )
			{
				// These folders should be empty at this point
				targetLocation = Path.Combine( programsDirectory, "Programs", "Welnemex Educational Systems");
				if ( Directory.Exists( targetLocation ) )
				{
					// The vendor Start Menu folder is deleted recursively here, not through
					// DeleteDirectoryRecursively, so this call has no retry.
					Directory.Delete( targetLocation, true );
				}

				foreach ( var linkToRemove in shortcutsToRemove )
				{
					targetLocation = Path.Combine( desktopDirectory, linkToRemove );
					if ( File.Exists( targetLocation ) )
					{
						File.Delete( targetLocation );
					}
				}
			}
		}


		/// <summary>
		/// Uses the registry to remove application directories/files that are left behind.
		/// </summary>
		private void RemoveApplicationDirectoriesAndFiles()
		{
			// Gathers install directories from both registry views into one set, so duplicates
			// collapse. The ProgramData DALNELIO folder is added every time, and RemoveDirectory
			// skips it if it is missing.
			if ( !this._removeProgramFiles )
			{
				return;
			}

			this._backgroundWorker.ReportProgress( 0, "Removing application directories and files ... " );

			var targets = new HashSet<String>();
			var registry64BaseKey = RegistryKey.OpenBaseKey( RegistryHive.LocalMachine, RegistryView.Registry64 );
			this.GatherApplicationDirectories( registry64BaseKey, ref targets );

			var registry32BaseKey = RegistryKey.OpenBaseKey( RegistryHive.LocalMachine, RegistryView.Registry32 );
			this.GatherApplicationDirectories( registry32BaseKey, ref targets );

			// Check the HKLM C:\ProgramData\Dalnelio for hot folders
			targets.Add(
				Path.Combine(
					Environment.GetFolderPath( Environment.SpecialFolder.CommonApplicationData ), "DALNELIO"
				)
			);

			foreach ( var target in targets )
			{
				this.RemoveDirectory( target );
				if ( this._backgroundWorker.CancellationPending )
				{
					this._doWorkEventArgs.Cancel = true;
					return;
				}
			}

			// The App Paths key is deleted only after the directories are gathered, because
			// GatherApplicationDirectories reads the install paths from it.
			this._backgroundWorker.ReportProgress( 0, "Removing K3000 application path registry settings ... " );
			var appPathsBaseKey = RegistryKey.OpenBaseKey( RegistryHive.LocalMachine, RegistryView.Registry64 );
			this.RemoveKeysFromRegistryBaseKey( appPathsBaseKey, new String[] { @"Software\Microsoft\Windows\CurrentVersion\App Paths\Welnemex 3000.exe" } );
		}


		/// <summary>
		/// Runs on the worker thread. It stores e so the helpers can set Cancel, then runs the
		/// steps in order. An exception ends the remaining steps: it is logged in three entries and
		/// summarized in a message box. The worker then completes without being cancelled.
		/// </summary>
		private void RunCleaner(object sender, DoWorkEventArgs e)
		{
			if ( !(sender is BackgroundWorker) )
			{
				throw new ArgumentException( "The supplied sender object must be a BackgroundWorker." );
			}

			try {
				// Must be set before any step runs, because every cancellation path writes through
				// this field.
				this._doWorkEventArgs = e;

				this._backgroundWorker.ReportProgress( 0, "Cleaning Start ... " );

				this.RemoveK3000FileAssociations();
				this.RemoveK3000InstallerRegistryEntries();
				this.RemoveK3ReadTheWebRegistrySettings();
				this.RemoveDesktopShortcuts();
				this.RemoveK3000ApplicationRegistrySettings();
				this.RemoveApplicationDirectoriesAndFiles();
				this.RemoveUserData();


				this._backgroundWorker.ReportProgress( 0, "Cleaning Complete." );
			}
			catch(Exception ex)
			{
				MainDialog.logWriter.WriteToLog( LogWriter.LogEventType.EXCEPTION, "Type: {0}", ex.GetType().ToString() );
				MainDialog.logWriter.WriteToLog( LogWriter.LogEventType.EXCEPTION, "Message: {0}", ex.Message );
				MainDialog.logWriter.WriteToLog( LogWriter.LogEventType.EXCEPTION, "Stack: {0}", ex.StackTrace );

				String exceptionDisplay = String.Format("An issue has occured during the cleaning process.{0}" +
					" This could be a file held by the system that can not be removed." +
					"  Make sure you are running the clean as Administrator." +
					"{0}Please see the log file {1} for details.", Environment.NewLine,LogWriter.LogFileName);

				// Adds the exception details to the message only when that application setting is
				// enabled.
				if (ApplicationSettingsHelper.ShowExceptionInformation)
				{
					exceptionDisplay += String.Format("{0}{0}An Exception was thrown:" + "{0}Message {1}" +
						"{0} Type {0}{2}{0} Stack{0}{3}{0}",
						Environment.NewLine, ex.Message, ex.GetType().ToString(), ex.StackTrace);
				}
				
				MessageBox.Show(exceptionDisplay,
					"Sorry ... ", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}


		/// <summary>
		/// Before a run it asks for confirmation and starts the worker. After a run has been
		/// triggered, the same button closes the dialog.
		/// </summary>
		private void _okButton_Click( object sender, EventArgs e )
		{
			if ( this._cleanupProcessTriggered )
			{
				this.DisplayUserMessage( "We are now closing the utility since the clean up process has been triggered and ran.", false );
				this.Close();
				return;
			}

			var result = MessageBox.Show(
				"This action will remove data and files and cannot be undone." + Environment.NewLine + Environment.NewLine + "Are you sure?",
				"Please Confirm ... ",
				MessageBoxButtons.YesNo,
				MessageBoxIcon.Question
			);

			if ( result == DialogResult.Yes )
			{
				// Disabling the button prevents a second RunWorkerAsync while the worker is busy,
				// which BackgroundWorker rejects.
				this._okButton.Enabled = false;
				this._cleanupProcessTriggered = true;
				
				this._instructionsTextBox.Clear();
				this._instructionsTextBox.ScrollBars = ScrollBars.Both;
				// The checkboxes are copied now so the worker thread never reads a UI control.
				this._removeProgramFiles = this._removeProgramFilesCheckBox.Checked;
				this._removeRegistrySettings = this._removeRegistrySettingsCheckBox.Checked;
				this._removeUserData = this._removeUserDataCheckBox.Checked;

				this._backgroundWorker.RunWorkerAsync();
			}
		}


		/// <summary>
		/// Runs on the UI thread after RunCleaner returns. A cancelled run leaves the Start label
		/// and the checkboxes enabled so the user can start again. Otherwise the dialog switches to
		/// Done and locks the options.
		/// </summary>
		private void WorkCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			this._okButton.Enabled = true;
			if ( e.Cancelled )
			{
				return;
			}

			this._okButton.Text = "&Done";

			this._cancelButton.Enabled = false;

			this._removeProgramFilesCheckBox.Enabled = false;
			this._removeRegistrySettingsCheckBox.Enabled = false;
			this._removeUserDataCheckBox.Enabled = false;
		}


		private void WorkerProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			// Progress 0 from the step methods is shown and logged. The 50 used during directory
			// recursion is only logged.
			var logOnly = e.ProgressPercentage > 0;
			this.DisplayUserMessage( (String)e.UserState, logOnly);
		}


		/// <summary>
		/// While the worker runs, this only requests cancellation and keeps the dialog open.
		/// Otherwise it closes the dialog.
		/// </summary>
		private void _cancelButton_Click( object sender, EventArgs e )
		{
			if ( this._backgroundWorker.IsBusy )
			{
				this._backgroundWorker.CancelAsync();
				this._cleanupProcessTriggered = false;
				return;
			}

			this.Close();
		}


		/// <summary>
		/// Asks for confirmation before enabling user data removal. Answering No unchecks the box,
		/// which raises CheckedChanged again, so this handler also runs for the unchecked state.
		/// </summary>
		private void _removeUserDataCheckBox_CheckedChanged( object sender, EventArgs e )
		{
			if ( this._removeUserDataCheckBox.Checked )
			{
				var result = MessageBox.Show(
					"Removing user data will eliminate all documents and settings associated with all Welnemex 3000 users on this system." + 
					Environment.NewLine + Environment.NewLine +
					"This is not normally performed when removing Welnemex 3000." +
					Environment.NewLine + Environment.NewLine + "Are you sure?",
					"One Moment ... ",
					MessageBoxButtons.YesNo,
					MessageBoxIcon.Warning
				);

				if ( result == DialogResult.No )
				{
					this._removeUserDataCheckBox.Checked = false;
				}
			}

			this.OptionControl_CheckChanged( sender, e );
		}


		/// <summary>
		/// Logs each option change with the checkbox's display text. Senders that are not
		/// checkboxes are ignored.
		/// </summary>
		private void OptionControl_CheckChanged(object sender, EventArgs e)
		{
			var checkbox = sender as CheckBox;
			if ( null != checkbox )
			{
				MainDialog.logWriter.WriteToLog(LogWriter.LogEventType.INFO, "The user has {0} the {1} option.",
					checkbox.Checked ? "selected" : "unselected", checkbox.Text);
			}
		}
	}
}
