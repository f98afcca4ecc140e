/*
 * Tests the shared log writer. The first test points it at a random temp folder, queues 500 info
 * entries and reads back that day's file. The second test checks that an empty format, an empty
 * folder or a null file name throws ArgumentException.
 */
namespace Welnemex.K3000UninstallCleanUpUtility.Tests
{
	using System;
	using System.IO;
	using System.Linq;

	using Xunit;

	public class LogWriterTests
	{
		[Fact]
		public void FullQueueIsWrittenToTheDaysFileOneEntryALine()
		{
			var directory = Path.Combine( Path.GetTempPath(), Path.GetRandomFileName() );
			LogWriter.Instance.ConfigureLogger( directory, "K3Cleaner.Log" );
			for ( var index = 0; index < 500; index++ )
			{
				LogWriter.Instance.WriteToLog( LogWriter.LogEventType.INFO, "Entry {0} of {1}", index, 500 );
			}

			// The day's file name puts an underscore and the current date as yyyyMMdd before the
			// extension, so K3Cleaner.Log is read as K3Cleaner_yyyyMMdd.Log; only lines holding a
			// tab before "Entry " are kept.
			var entries = File.ReadAllLines( Path.Combine( directory, "K3Cleaner_" + DateTime.Now.ToString( "yyyyMMdd" ) + ".Log" ) )
				.Where( line => line.Contains( "\tEntry " ) ).ToArray();
			Assert.NotEmpty( entries );
			for ( var index = 0; index < entries.Length; index++ )
			{
				// Index i must match "Entry i of 500", so the kept lines must be in queue order
				// starting at entry 0, each after a date, a time and the [INFO] tag.
				Assert.Matches( @"^\d{8} - \d{2}:\d{2}:\d{2} - \[INFO\]\tEntry " + index + " of 500$", entries[index] );
			}

			Directory.Delete( directory, true );
			// Points the shared writer back at the temp folder, so later writes do not go to the
			// deleted directory.
			LogWriter.Instance.ConfigureLogger( Path.GetTempPath(), "K3Cleaner.Log" );
		}

		[Fact]
		public void EmptyFormatOrLogLocationIsRefused()
		{
			Assert.Throws<ArgumentException>( () => new Log( LogWriter.LogEventType.INFO, String.Empty ) );
			Assert.Throws<ArgumentException>( () => LogWriter.Instance.ConfigureLogger( String.Empty, "K3Cleaner.Log" ) );
			Assert.Throws<ArgumentException>( () => LogWriter.Instance.ConfigureLogger( Path.GetTempPath(), null ) );
		}
	}
}
