/*
 * Read-only view of a run: whether it is running, real or virtual mode, start and current money
 * for each mode, app and user ids, site url and custom parameters.
 */
using System.Collections.Generic;
using System.Reflection;

namespace PelraVik
{
	public interface IAuthState
	{
		bool Running { get; }

		bool IsRealMode { get; }

		ulong StartMoney { get; }

		ulong CurrentMoney { get; }

		ulong VirtualStartMoney { get; }

		ulong VirtualCurrentMoney { get; }

		string AppId { get; }

		string UserId { get; }

		string SiteUrl { get; }

		Dictionary<string, string> CustomParamList { get; }

		/// <summary>
		/// Reads the version of the assembly holding this interface; empty when that version is
		/// null.
		/// </summary>
		public string Version => Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? "";
	}
}
