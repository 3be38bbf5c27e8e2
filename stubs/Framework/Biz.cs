// Plain stand-in of the maker's business SDK (SagoBiz): only the native operating system version
// that src/ reads. The SDK is there when the OS_VERSION setting (an environment variable) names
// a version; without it Instance is null, as before the SDK has started.
using System;

namespace SagoBiz
{
	public class Native
	{
		public string OperatingSystemVersion { get; internal set; }
	}

	public class Controller
	{
		public static Controller Instance
		{
			get
			{
				string version = Environment.GetEnvironmentVariable("OS_VERSION");
				return string.IsNullOrEmpty(version) ? null : new Controller { Native = new Native { OperatingSystemVersion = version } };
			}
		}

		public Native Native { get; private set; }

		public static implicit operator bool(Controller controller)
		{
			return controller != null;
		}
	}
}
