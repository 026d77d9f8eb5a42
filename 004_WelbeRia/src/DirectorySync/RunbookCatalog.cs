/*
 * Defines RunbookCatalog, an agent message carrying a list of migration configurations that starts
 * null until set.
 */
using System.Collections.Generic;

namespace DirectorySync
{

	public class RunbookCatalog : AgentMessage
	{
		private System.Collections.Generic.List<MigrationConfiguration> _runbooks;

		public System.Collections.Generic.List<MigrationConfiguration>  Runbooks
		{	
			get
			{
				return _runbooks;
			}
			set
			{
				_runbooks = value;
			}
		}
	}

}
