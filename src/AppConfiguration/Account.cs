/*
 * Reads one account element of the settings XML into a read-only object holding the user name,
 * password, active flag and the search text of each keyword child; Configuration builds one per
 * element.
 */
#region Using directives

using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;

#endregion

namespace LanroVo.AppConfiguration
{
	[DebuggerDisplay("{_userName}")]
	internal class Account
	{
		#region Private Fields

		private readonly string _userName;
		private readonly string _password;
		private readonly bool _isActive;
		private readonly List<string> _autoFollowKeywords = new List<string>();

		#endregion

		#region Constructor & Finalizer

		/// <summary>
		/// If the userName, password, active or search attribute is missing, the indexer yields
		/// null, reading Value throws, and the whole configuration load fails.
		/// </summary>
		public Account( XmlNode accountNode )
		{
			_userName = accountNode.Attributes[ "userName" ].Value; // "@userName" funktioniert irgendwie nicht.
			_password = accountNode.Attributes[ "password" ].Value;
			// The comparison is case-sensitive, so only the exact text "true" activates the
			// account; "True" or "1" leave it inactive.
			_isActive = accountNode.Attributes[ "active" ].Value == "true";

			XmlNodeList autoFollowKeywordNodes = accountNode.SelectNodes( "autoFollowKeywords/keyword" );
			if( autoFollowKeywordNodes != null )
			{
				foreach( XmlNode node in autoFollowKeywordNodes )
				{
					_autoFollowKeywords.Add( node.Attributes[ "search" ].Value ); // "@search" funktioniert irgendwie nicht.
				}
			}
		}

		#endregion

		#region Public Properties

		public string UserName
		{
			get { return _userName; }
		}

		public string Password
		{
			get { return _password; }
		}

		public string[] AutoFollowKeywords
		{
			// Each call returns a new array, so callers cannot change the stored keyword list.
			get { return _autoFollowKeywords.ToArray(); }
		}

		public bool IsActive
		{
			get { return _isActive; }
		}

		#endregion
	}
}
