/*
 * Stand-in for the TweetSharp library, only the members LanroVo calls: one fluent object builds a
 * request and sends it with basic authentication below the TWITTER_URL setting's address.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Dimebrain.TweetSharp.Model;

#endregion

namespace Dimebrain.TweetSharp.Fluent
{
	public interface ITwitterLeafNode
	{
		string Request();
	}

	public class FluentTwitter : ITwitterLeafNode
	{
		#region Private Fields

		private string _userName;
		private string _password;
		private string _path;
		private HttpMethod _method = HttpMethod.Get;

		#endregion

		#region Fluent Calls

		public static FluentTwitter CreateRequest()
		{
			return new FluentTwitter();
		}

		public FluentTwitter AuthenticateAs( string userName, string password )
		{
			_userName = userName;
			_password = password;
			return this;
		}

		public FluentTwitter Search()
		{
			return this;
		}

		public FluentTwitter Query()
		{
			return this;
		}

		public FluentTwitter Containing( string text )
		{
			_path = "search.json?q=" + Uri.EscapeDataString( text );
			return this;
		}

		public FluentTwitter Friendships()
		{
			return this;
		}

		public FluentTwitter Befriend( string screenName )
		{
			_path = "friendships/create/" + Uri.EscapeDataString( screenName ) + ".json";
			_method = HttpMethod.Post;
			return this;
		}

		public ITwitterLeafNode AsJson()
		{
			return this;
		}

		#endregion

		/// <summary>
		/// Returns the body of any answer; a failed connection throws.
		/// </summary>
		public string Request()
		{
			using HttpClient client = new HttpClient();
			// This stub sends every request below the TWITTER_URL address, or localhost when that
			// is unset, whereas TweetSharp sends its requests to Twitter's own servers.
			client.BaseAddress = new Uri( Environment.GetEnvironmentVariable( "TWITTER_URL" ) ?? "http://localhost:8080/" );
			HttpRequestMessage request = new HttpRequestMessage( _method, _path );
			request.Headers.Authorization = new AuthenticationHeaderValue( "Basic",
				Convert.ToBase64String( Encoding.UTF8.GetBytes( _userName + ":" + _password ) ) );
			using HttpResponseMessage response = client.Send( request );
			return new StreamReader( response.Content.ReadAsStream() ).ReadToEnd();
		}
	}
}

namespace Dimebrain.TweetSharp.Model
{
	public class TwitterSearchResult
	{
		[JsonPropertyName( "results" )]
		public List< TwitterSearchStatus > Statuses { get; set; }
	}

	public class TwitterSearchStatus
	{
		[JsonPropertyName( "from_user" )]
		public string FromUserScreenName { get; set; }
	}

	public class TwitterUser
	{
		[JsonPropertyName( "screen_name" )]
		public string ScreenName { get; set; }
	}
}

namespace Dimebrain.TweetSharp.Extensions
{
	public static class TwitterExtensions
	{
		public static TwitterSearchResult AsSearchResult( this string text )
		{
			TwitterSearchResult result = Parse< TwitterSearchResult >( text );
			return result?.Statuses == null ? null : result;
		}

		public static TwitterUser AsUser( this string text )
		{
			TwitterUser user = Parse< TwitterUser >( text );
			return user?.ScreenName == null ? null : user;
		}

		// Null where the text is no JSON object of that type; an error body is no user.
		private static T Parse< T >( string text ) where T : class
		{
			try
			{
				return JsonSerializer.Deserialize< T >( text );
			}
			catch( JsonException )
			{
				return null;
			}
		}
	}
}
