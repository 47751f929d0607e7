/*
 * Prints a banner and, unless another process holds the named mutex, loads the configuration. For
 * each active account it runs one search per keyword and sends a follow request for the author of
 * every returned post. Every request authenticates with the account's user name and password. An
 * exception ends all remaining work after its message is printed.
 */
#region Using directives

using System;
using System.Threading;
using Dimebrain.TweetSharp.Extensions;
using Dimebrain.TweetSharp.Fluent;
using Dimebrain.TweetSharp.Model;
using LanroVo.AppConfiguration;
using System.Diagnostics;

#endregion

namespace LanroVo
{
	internal class Program
	{
		private static Mutex _mutex;

		internal static void Main( string[] args )
		{
			Console.WriteLine( "LANROVO" );
			Console.WriteLine( "Small Twitter utility. © 2009 Contoso Labs - http://contoso.example" ); 
			Console.WriteLine( "Version {0}.", typeof( Program ).Assembly.GetName().Version );
			Console.WriteLine();
			Console.WriteLine( "Currently this tool does an auto-follow of users, based on keywords." );
			Console.WriteLine( "You can follow the author (in German) on http://twitter.com/ExampleAuthor" );
			Console.WriteLine();
			Console.WriteLine();

			// Applikation just once!
			if( IsAlreadyRunning )
			{
				Console.WriteLine( "Application is already running, exiting." );
			}
			else
			{
				// A single try covers all accounts, so a failure on one keyword also skips every
				// later keyword and account.
				try
				{
					Configuration config = new Configuration();
					foreach( Account account in config.Accounts )
					{
						Console.WriteLine( "Processing account '{0}'...", account.UserName );

						foreach( string keyword in account.AutoFollowKeywords )
						{
							Console.WriteLine( "    Processing keyword '{0}'...", keyword );

							ITwitterLeafNode searchRequest = FluentTwitter.CreateRequest()
								.AuthenticateAs( account.UserName, account.Password )
								.Search().Query().Containing( keyword ).AsJson();

							string searchResponse = searchRequest.Request();
							TwitterSearchResult searchResult = searchResponse.AsSearchResult();

							if( searchResult != null && searchResult.Statuses != null )
							{
								// Authors are not deduplicated: an author of three returned posts
								// gets three follow requests.
								foreach( TwitterSearchStatus status in searchResult.Statuses )
								{
									string screenName = status.FromUserScreenName;

									ITwitterLeafNode followRequest = FluentTwitter.CreateRequest()
										.AuthenticateAs( account.UserName, account.Password )
										.Friendships().Befriend( screenName ).AsJson();

									string followResponse = followRequest.Request();
									if( followResponse != null )
									{
										TwitterUser user = followResponse.AsUser();
										// Only a response that parses as a user is reported; any
										// other response is skipped silently.
										if( user != null )
										{
											Console.WriteLine( "        User '{0}' added to follow list.", user.ScreenName );
										}
									}
								}
							}
						}
					}
				}
				catch( Exception ex )
				{
					Console.WriteLine();
					Console.WriteLine( "Error during executing: '{0}'.", ex.Message );
					Console.WriteLine();
				}
			}

			Console.WriteLine();
			Console.WriteLine();
			Console.WriteLine( "LANROVO finished." );
		}

		protected static bool IsAlreadyRunning
		{
			get
			{
				// The mutex is requested as owned and named after the process. If another process
				// owns it, the zero-timeout WaitOne fails at once and the property returns true.
				// The static field keeps the mutex referenced while Main runs.
				_mutex = new Mutex( true, Process.GetCurrentProcess().ProcessName );
				return !_mutex.WaitOne( 0, false );
			}
		}
	}
}
