/*
 * Runs the built program as a process, with its configuration written beside it, one job a test.
 * One class, so the runs never overlap.
 */
#region Using directives

using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

#endregion

namespace LanroVo.Tests
{
	public class ProgramTests
	{
		/// <summary>
		/// One active account with two keywords; its run stops at the first keyword when no server
		/// answers, so the Errors test can check that 'twitter' is never reached.
		/// </summary>
		private const string Account = "<account userName='lanro' password='secret' active='true'><autoFollowKeywords>"
			+ "<keyword search='csharp' /><keyword search='twitter' /></autoFollowKeywords></account>";

		#region Helpers

		private static string Accounts( string accounts )
		{
			return "<lanroVo><accounts>" + accounts + "</accounts></lanroVo>";
		}

		/// <summary>
		/// Deletes any configuration left beside the built program before writing the new one, so a
		/// null configuration really means no file. Reading standard output to its end blocks until
		/// the child closes it.
		/// </summary>
		private static string Run( string configuration, string twitterUrl = null )
		{
			string configFile = Path.Combine( AppContext.BaseDirectory, "LanroVoConfiguration.xml" );
			File.Delete( configFile );
			if( configuration != null )
			{
				File.WriteAllText( configFile, configuration );
			}
			return Start( "LanroVo.dll", twitterUrl ).StandardOutput.ReadToEnd();
		}

		/// <summary>
		/// Starts dotnet in the test output directory. TWITTER_URL is set only when a URL is given;
		/// otherwise the child inherits the test process's environment.
		/// </summary>
		private static Process Start( string arguments, string twitterUrl )
		{
			ProcessStartInfo info = new ProcessStartInfo( "dotnet", arguments ) { RedirectStandardOutput = true, WorkingDirectory = AppContext.BaseDirectory };
			if( twitterUrl != null )
			{
				info.Environment[ "TWITTER_URL" ] = twitterUrl;
			}
			return Process.Start( info );
		}

		/// <summary>
		/// Binding to port 0 makes the system pick an unused loopback port. The listener is stopped
		/// at once, so with no server started there, connections to that URL are refused.
		/// </summary>
		private static string FreeUrl()
		{
			TcpListener listener = new TcpListener( IPAddress.Loopback, 0 );
			listener.Start();
			string url = "http://localhost:" + ( (IPEndPoint)listener.LocalEndpoint ).Port + "/";
			listener.Stop();
			return url;
		}

		#endregion

		[Fact]
		public void Start_PrintsBannerAndFinishes()
		{
			string output = Run( Accounts( "" ) );

			Assert.StartsWith( "LANROVO\nSmall Twitter utility.", output );
			Assert.Contains( "Version 1.0.0.0.\n", output );
			Assert.EndsWith( "\n\n\nLANROVO finished.\n", output );
		}

		[Fact]
		public void SecondInstance_DoesNothing()
		{
			using Mutex mutex = new Mutex( true, "dotnet" );
			// The test thread owns a mutex named 'dotnet' for the whole child run, and the
			// assertions expect the child to report itself as a second instance. The owning thread
			// has to release the mutex before it is disposed.
			string output = Run( Accounts( Account ) );
			mutex.ReleaseMutex();

			Assert.Contains( "Application is already running, exiting.", output );
			Assert.DoesNotContain( "Processing", output );
			Assert.EndsWith( "LANROVO finished.\n", output );
		}

		[Fact]
		public void Configuration_KeepsExactlyActiveAccountsAndFailsWhole()
		{
			// A null configuration leaves no file, so loading fails before anything else runs.
			Assert.Contains( "Error during executing: 'Could not find file", Run( null ) );

			// 'True' with a capital letter is not taken as active; the output must never name that
			// account.
			string output = Run( Accounts( "<account userName='off' password='p' active='True'><autoFollowKeywords><keyword search='x' />"
				+ "</autoFollowKeywords></account><account userName='on' password='p' active='true' />" ) );
			Assert.DoesNotContain( "'off'", output );
			Assert.Contains( "Processing account 'on'...\n\n", output );

			// An account without a password fails the load before any account is processed.
			output = Run( Accounts( "<account userName='on' password='p' active='true' /><account userName='x' active='true' />" ) );
			// The whole load fails, so even the valid first account is never processed.
			Assert.Contains( "Error during executing: 'Object reference", output );
			Assert.DoesNotContain( "Processing", output );
		}

		[Fact]
		public void AutoFollow_FollowsAuthorsWhoAreUsers()
		{
			string url = FreeUrl();
			Process server = Start( "TwitterServer.dll data.json " + url, null );
			// Reading the server's first line, its listening message, waits until it accepts
			// connections.
			server.StandardOutput.ReadLine();
			string output = Run( File.ReadAllText( Path.Combine( AppContext.BaseDirectory, "shipped.xml" ) ), url );
			server.Kill();

			Assert.Contains( "Processing account 'lanro'...\n    Processing keyword 'csharp'...\n        User 'alice' added to follow list.\n"
				+ "    Processing keyword 'twitter'...\n        User 'bob' added to follow list.\n\n", output );
			// Bob is only followed; he is never processed as an account.
			Assert.DoesNotContain( "'bob'...", output );
			// After the kill, the server's remaining output holds one line for each follow, in
			// request order.
			Assert.Equal( "lanro follows alice\nlanro follows bob\n", server.StandardOutput.ReadToEnd() );
		}

		[Fact]
		public void Errors_EndAllRemainingWork()
		{
			// No server listens on the free URL, and a second account shows that work stops after
			// the first failure.
			string output = Run( Accounts( Account + "<account userName='next' password='p' active='true' />" ), FreeUrl() );

			Assert.Contains( "Processing keyword 'csharp'...\n\nError during executing: 'Connection refused", output );
			Assert.DoesNotContain( "'twitter'", output );
			Assert.DoesNotContain( "next", output );
			Assert.EndsWith( "LANROVO finished.\n", output );
		}
	}
}
