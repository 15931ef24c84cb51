/*
 * Runs the program's setup on startup: native setup calls, two endless background browser loops,
 * the start window, then config, settings, money names and the log writer, and finally the UI
 * language. The config is saved again when the application exits. ProcessData holds one parsed
 * netstat row: process id, protocol and local port.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using AutoPlex.Config;
using F4U.Common;
using PelraVik;
using Tls13Proxy;

namespace AutoPlex
{
	/// <summary>
	/// App.xaml에 대한 상호 작용 논리
	/// </summary>
	public partial class App : Application
	{
		/// <summary>When the program's assembly was built, shown as the main window's title.</summary>
		public static string AppBuildTime => System.IO.File.GetLastWriteTime(typeof(App).Assembly.Location).ToString("yyyy-MM-dd HH:mm");

		protected override void OnStartup(StartupEventArgs e)
		{
			AppStartup.smethod_20(1376);
			Setup.SetupRuntime("play.example");
			Setup.SetupProxy();
			// Both loops start before any browser exists: CheckTab does nothing while
			// ChromeProcess is null, and ReloadChromeHandle waits while ActiveSession is null.
			Task.Run(() => ChromeMagnager.CheckTab());
			Task.Run(() => ChromeMagnager.ReloadChromeHandle());
			StartupUri = new(StringTable.smethod_20(248), UriKind.Relative);
			AppClient.Instance.MainUrl = "http://203.0.113.10?act=tenplay";
			AppConfig.Load(F.smethod_7());
			AppSetting.Load(F.smethod_1());
			MoneySet.ReloadNames("");
			LogWriter.Instance.Initialize(F.smethod_9());
			Initialize();

			// Only AppConfig is written back on exit; if no instance was loaded, the
			// null-conditional skips the save.
			Exit += (s, e2) => AppConfig.Instance?.Save(F.smethod_7());

			base.OnStartup(e);
		}

		private static void Initialize()
		{
			var lang = Localization.Language.Korean;
			// An empty or unknown name makes Enum.Parse throw, the exception is swallowed, and
			// Korean stays selected.
			try { lang = Enum.Parse<Localization.Language>(AppConfig.Instance?.Language ?? ""); } catch { }
			Localization.TrySetLanguage(lang);
		}
	}

	public sealed class ProcessData
	{
		private int processId;
		private int port;
		private string protocol = string.Empty;

		internal ProcessData(int processId, string protocol, int port)
		{
			this.processId = processId;
			this.protocol = protocol;
			this.port = port;
		}

		public int GetProcessId()
		{
			return processId;
		}

		public string GetProtocol()
		{
			return protocol;
		}

		public int GetPort()
		{
			return port;
		}
	}
}
