/*
 * Loads the settings file from the entry assembly's directory and exposes its active accounts as
 * an array, in document order.
 */
#region Using directives

using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;

#endregion

namespace LanroVo.AppConfiguration
{
	internal class Configuration
	{
		#region Private Fields

		private readonly List< Account > _accounts = new List< Account >();

		#endregion

		#region Constructor & Finalizer

		public Configuration()
		{
			string configFile = Path.Combine( Path.GetDirectoryName( Assembly.GetEntryAssembly().Location ), "LanroVoConfiguration.xml" );

			XmlDocument doc = new XmlDocument();
			// If the file is missing or malformed, this throws, and the catch in Main prints the
			// message.
			doc.Load( configFile );

			XmlNodeList accountNodes = doc.SelectNodes( "lanroVo/accounts/account" );
			if( accountNodes != null )
			{
				foreach( XmlNode accountNode in accountNodes )
				{
					Account account = new Account( accountNode );
					// Inactive accounts are dropped here, so every entry in Accounts has IsActive
					// true.
					if( account.IsActive )
					{
						_accounts.Add( account );
					}
				}
			}
		}

		#endregion

		#region Public Properties

		public Account[] Accounts
		{
			get { return _accounts.ToArray(); }
		}

		#endregion
	}
}
