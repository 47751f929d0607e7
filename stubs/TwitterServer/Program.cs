/*
 * Stand-in for the Twitter service: serves the search and follow calls of the TweetSharp stand-in
 * from the users and posts of a JSON data file, each call authenticated against those users.
 * Usage: TwitterServer DATAFILE [URL], URL defaulting to http://localhost:8080/.
 */
#region Using directives

using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;

#endregion

namespace TwitterServer
{
	internal class Program
	{
		#region Data File

		private record User( string Name, string Password );

		private record Post( string Author, string Text );

		private record Data( User[] Users, Post[] Posts );

		#endregion

		internal static void Main( string[] args )
		{
			Data data = JsonSerializer.Deserialize< Data >( File.ReadAllText( args[ 0 ] ), new JsonSerializerOptions( JsonSerializerDefaults.Web ) );
			string url = args.Length > 1 ? args[ 1 ] : "http://localhost:8080/";
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add( url );
			listener.Start();
			Console.WriteLine( "Listening on {0}", url );

			while( true )
			{
				HttpListenerContext context = listener.GetContext();
				(int status, object answer) = Answer( data, context.Request );
				byte[] body = JsonSerializer.SerializeToUtf8Bytes( answer );
				context.Response.StatusCode = status;
				context.Response.OutputStream.Write( body );
				context.Response.Close();
			}
		}

		private static (int, object) Answer( Data data, HttpListenerRequest request )
		{
			string path = request.Url.AbsolutePath;
			string header = request.Headers[ "Authorization" ] ?? "";
			string credentials = header.StartsWith( "Basic " ) ? Encoding.UTF8.GetString( Convert.FromBase64String( header.Substring( 6 ) ) ) : "";
			User follower = data.Users.FirstOrDefault( u => u.Name + ":" + u.Password == credentials );
			if( follower == null )
			{
				return (401, new { error = "Could not authenticate you." });
			}

			if( request.HttpMethod == "GET" && path == "/search.json" )
			{
				string query = request.QueryString[ "q" ] ?? "";
				return (200, new { results = data.Posts
					.Where( p => p.Text.Contains( query, StringComparison.OrdinalIgnoreCase ) )
					.Select( p => new { from_user = p.Author, text = p.Text } ) });
			}

			const string followPath = "/friendships/create/";
			if( request.HttpMethod == "POST" && path.StartsWith( followPath ) && path.EndsWith( ".json" ) )
			{
				string name = Uri.UnescapeDataString( path[ followPath.Length..^5 ] );
				// Twitter stores a new friendship, but this stub only prints the follow and keeps
				// nothing, so the same follow call succeeds again each time it is repeated.
				if( data.Users.Any( u => u.Name == name ) )
				{
					Console.WriteLine( "{0} follows {1}", follower.Name, name );
					return (200, new { screen_name = name });
				}
			}

			return (404, new { error = "Not found." });
		}
	}
}
