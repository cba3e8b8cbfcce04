/*
 * Holds an app server endpoint as a host name and port, compares hosts case-insensitively, and
 * converts to and from "host[:port]" text. TryParse uses the text after the last colon as the port
 * and uses the 36191 default when no colon is present. ToString leaves out the port when it equals
 * that default.
 */
using System.Linq;

namespace inFlow.Deployment
{
	public class AppServerConnectionInfo
	{
		public const int DefaultAppServerPortStarting36 = 36191;
		public const int DefaultAppServerPortBefore36 = 5700;

        public string HostName { get; }

		public int Port { get; }

		public AppServerConnectionInfo(string hostName, int port)
		{
			this.HostName = hostName;
			this.Port = port;
		}

		protected bool Equals(AppServerConnectionInfo other)
		{
			return string.Equals(this.HostName, other.HostName, System.StringComparison.InvariantCultureIgnoreCase) && this.Port == other.Port;
		}

		public override bool Equals(object obj)
		{
			if( obj == null ) {
				return false;
			}
			if( ReferenceEquals(this, obj) ) {
				return true;
			}
			// Requires the exact same runtime type, so a subclass instance never equals a base
			// instance.
			if( obj.GetType() != this.GetType() ) {
				return false;
			}

			return this.Equals((AppServerConnectionInfo)obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// Hashes the host with the same ignore-case comparer Equals uses, so equal
				// instances hash alike. A null host contributes 0.
				return (((this.HostName != null) ? System.StringComparer.InvariantCultureIgnoreCase.GetHashCode(this.HostName) : 0) * 397) ^ this.Port;
			}
		}

		public override string ToString()
		{
			return this.Port != DefaultAppServerPortStarting36 ? $"{this.HostName}:{this.Port}" : this.HostName;
		}

		public static bool TryParse(string value, out AppServerConnectionInfo rv)
		{
			rv = null;
			try {
				var splits = value.Split(':');
				if( splits.Length == 1 ) {
					rv = new AppServerConnectionInfo(hostName: splits[0], port: DefaultAppServerPortStarting36);
					return true;
				} else if( splits.Length > 1 ) {
					int port;
					if( int.TryParse(splits.Last(), out port) ) {
						// Rejoins every piece but the last, so "a:b:80" gives host "a:b" and port
						// 80.
						rv = new AppServerConnectionInfo(hostName: string.Join(":", splits.Take(splits.Length - 1)), port: port);
						return true;
					} else {
						return false;
					}
				} else {
					return false;
				}
			} catch {
				return false;
			}
		}
	}
}
