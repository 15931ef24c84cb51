/*
 * Drives one Chrome instance over the DevTools protocol and passes the payload of every WebSocket
 * frame its pages receive to AutoBetController. LaunchChrome starts Chrome on DebugPort, opens
 * siteUrl in a page tab and keeps that tab as ActiveSession. CheckTab polls the target list every
 * 500 ms and attaches a session to each new page or iframe. The sessions dictionary is shared by
 * both paths, so a target id is attached only once. ReloadChromeHandle reloads the active page
 * every three minutes, and KillProcess ends processes that it finds by their local port in netstat
 * output.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MasterDevs.ChromeDevTools;
using MasterDevs.ChromeDevTools.Protocol.Chrome.DOM;
using MasterDevs.ChromeDevTools.Protocol.Chrome.Network;
using MasterDevs.ChromeDevTools.Protocol.Chrome.Page;
using MasterDevs.ChromeDevTools.Protocol.Chrome.Runtime;
using Newtonsoft.Json;
using Tls13Proxy;

namespace AutoPlex
{
	internal class ChromeMagnager
	{
		public static  IChromeProcess ChromeProcess;
		public static  IChromeSession ActiveSession;
		public static  IChromeSession SecondarySession;
		/// <summary>
		/// Used both as the navigation target and as a substring to match an existing page's url;
		/// an empty value matches every url.
		/// </summary>
		public static  string siteUrl = "";
		/// <summary>
		/// Keyed by DevTools target id. ClearTab removes every entry, and CheckTab those whose target
		/// is gone.
		/// </summary>
		private static  ConcurrentDictionary<string, IChromeSession> sessions = new ConcurrentDictionary<string, IChromeSession>();
		/// <summary>
		/// Chrome's remote-debugging port, also used by KillProcess to find the browser's process.
		/// </summary>
		public static  int DebugPort = 9667;

		public static  void  KillProcessById(int processId)
		{
			try
			{
				// GetProcessById throws when no process has this id; that exception and a failed
				// Kill are only logged.
				Process processById = Process.GetProcessById(processId);
				processById?.Kill();
			}
			catch (Exception ex)
			{
				Console.WriteLine("killProcess error - " + ex.Message);
			}
		}

		public static void KillProcess()
		{
			try
			{
				// Each lookup runs netstat again, so the two ports below cost two runs.
				ProcessData processData = GetPortMappings().Find((ProcessData x) => x.GetPort() == DebugPort);
				if (processData != null)
				{
					// CheckTab ends the program when the targets cannot be read, so it stops reading
					// them before the browser is ended on purpose.
					ChromeProcess = null;
					KillProcessById(processData.GetProcessId());
				}
				ProcessData processData2 = GetPortMappings().Find((ProcessData x) => x.GetPort() == 8080);
				if (processData2 != null)
				{
					KillProcessById(processData2.GetProcessId());
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine("killProcessByPort error - " + ex.Message);
			}
		}

		/// <summary>
		/// Returns true only when a browser and an active session exist and the target list has at
		/// least one entry. In every other case, including an exception while reading the targets,
		/// it launches Chrome and returns false.
		/// </summary>
		public static bool CrhomeExcute()
		{
			bool result = false;
			try
			{
				if (ChromeProcess != null && ActiveSession != null && ChromeProcess.GetSessionInfo().Result.LastOrDefault() != null)
				{
					result = true;
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("checkBrowser error - " + ex.Message);
			}
			if (!result)
			{
				LaunchChrome();
			}
			return result;
		}

		public static void ClearTab()
		{
			// After clearing, the next CheckTab poll treats every page and iframe as new and opens
			// fresh sessions for them, including ActiveSession's tab.
			sessions.Clear();
		}
		
		/// <summary>
		/// Polls every 500 ms, forgets targets that are gone and attaches one session to each target
		/// id not yet attached here or by LaunchChrome. Any failure while reading the targets ends
		/// the whole application.
		/// </summary>
		public static async Task CheckTab()
		{
			while (true)
			{
				try
				{
					if (ChromeProcess != null)
					{
						try
						{
							ChromeSessionInfo[] targets = ChromeProcess.GetSessionInfo().Result;
							// A closed tab no longer counts as open.
							foreach (string id in sessions.Keys.Except(targets.Select(target => target.Id)))
							{
								sessions.TryRemove(id, out _);
							}
							foreach (ChromeSessionInfo chromeSessionInfo in targets)
							{
								// Only pages and their frames carry the game's sockets; Chrome's own UI and
								// workers are not attached, so they do not count as a popup either.
								if ((chromeSessionInfo.Type == "page" || chromeSessionInfo.Type == "iframe") && sessions.TryAdd(chromeSessionInfo.Id, null))
								{
									IChromeSession chromeSession = new ChromeSessionFactory().Create(chromeSessionInfo.WebSocketDebuggerUrl);
									// Replaces the null placeholder once the session is connected.
									sessions[chromeSessionInfo.Id] = chromeSession;
									_ = chromeSession.SendAsync<MasterDevs.ChromeDevTools.Protocol.Chrome.DOM.EnableCommand>().Result;
									_ = chromeSession.SendAsync<MasterDevs.ChromeDevTools.Protocol.Chrome.Network.EnableCommand>().Result;
									_ = chromeSession.SendAsync<MasterDevs.ChromeDevTools.Protocol.Chrome.Page.EnableCommand>().Result;
									_ = chromeSession.SendAsync<MasterDevs.ChromeDevTools.Protocol.Chrome.Runtime.EnableCommand>().Result;
									chromeSession.Subscribe<ResponseReceivedEvent>(delegate(ResponseReceivedEvent responseReceivedEvent)
									{
									});
									chromeSession.Subscribe<WebSocketFrameReceivedEvent>(delegate(WebSocketFrameReceivedEvent webSocketFrameReceivedEvent)
									{
										try
										{
											// Exceptions from the handler are discarded, so the
											// subscription stays in place.
											AutoBetController.Instance().callRecive(webSocketFrameReceivedEvent.Response.PayloadData);
										}
										catch
										{
										}
									});
								}
							}
						}
						catch
						{
							ChromeProcess = null;
							// Ends the whole application, not just this loop.
							Process.GetCurrentProcess().Kill();
						}
					}
				}
				catch (Exception)
				{
				}
				await Task.Delay(500);
			}
		}

		public static bool checkPopup()
		{
			// Counts iframes as well as tabs. A main tab plus one popup gives 2, which is true,
			// and so does a single tab with one iframe target.
			return sessions.Count >= 2;
		}

		public static async Task ReloadChromeHandle()
		{
			while (true)
			{
				// ActiveSession is checked only before each 180000 ms (three minute) wait. If it
				// became null during the wait, ReloadPage's call throws and the error is only
				// logged.
				while (ActiveSession != null)
				{
					await Task.Delay(180000);
					ReloadPage();
				}
				await Task.Delay(500);
			}
		}

		public static  void  ReloadPage()
		{
			try
			{
				// Blocks until Chrome answers the reload.
				_ = ActiveSession.SendAsync(new ReloadCommand()).Result;
			}
			catch (Exception ex)
			{
				Console.WriteLine(System.Reflection.MethodBase.GetCurrentMethod().Name + " error - " + ex.Message);
			}
		}

		private static  void  LaunchChrome()
		{
			try
			{
				// The proxy argument points at the local proxy's port. The profile folder is
				// ChromeUserData under the current directory, quoted so a path with spaces stays
				// one argument.
				ChromeProcess = new ChromeProcessFactory(new StubbornDirectoryCleaner(), Browser.Chrome.GetChromeInstallPath()).Create(siteUrl, DebugPort, false, "localhost:" + LocalTunnelProxy.ProxyPort.ToString(), "\"" + System.IO.Path.Combine(Environment.CurrentDirectory, "ChromeUserData") + "\"", "0,0", "1440,840");
				Console.WriteLine("sessions - " + JsonConvert.SerializeObject(ChromeProcess.GetSessionInfo().Result));
				// Takes the first page that is a new tab, a welcome page or already on siteUrl. If
				// there is none, Find returns null, the next line throws, and the catch leaves
				// ActiveSession unchanged.
				ChromeSessionInfo chromeSessionInfo = ChromeProcess.GetSessionInfo().Result.ToList().Find((ChromeSessionInfo x) => x.Type == "page" && (x.Url.StartsWith("chrome://newtab") || x.Url.StartsWith("chrome://welcome") || x.Url.Contains(siteUrl)));
				Console.WriteLine("Websocket debug url - " + chromeSessionInfo.WebSocketDebuggerUrl);
				// CreateSession returns null if it fails before connecting; the SendAsync call
				// below then throws and is caught.
				ActiveSession = CreateSession(chromeSessionInfo);
				_ = ActiveSession.SendAsync(new NavigateCommand
				{
					Url = siteUrl
				}).Result;
				// Each tab's frames are taken once: here, unless CheckTab has already attached this tab.
				if (!sessions.TryAdd(chromeSessionInfo.Id, ActiveSession))
				{
					// CheckTab's own session for this tab already forwards its frames, so
					// ActiveSession is not subscribed.
					return;
				}
				ActiveSession.Subscribe<ResponseReceivedEvent>(delegate(ResponseReceivedEvent responseReceivedEvent)
				{
				});
				ActiveSession.Subscribe<WebSocketFrameReceivedEvent>(delegate(WebSocketFrameReceivedEvent webSocketFrameReceivedEvent)
				{
					try
					{
						AutoBetController.Instance().callRecive(webSocketFrameReceivedEvent.Response.PayloadData);
					}
					catch
					{
					}
				});
			}
			catch (Exception ex)
			{
				Console.WriteLine(System.Reflection.MethodBase.GetCurrentMethod().Name + " error - " + ex.Message);
			}
		}

		/// <summary>
		/// Enables the DOM, Network, Page and Runtime domains. If enabling fails after the
		/// connection succeeds, the session is still returned, with only some domains enabled.
		/// </summary>
		private static  IChromeSession CreateSession(ChromeSessionInfo chromeSessionInfo)
		{
			IChromeSession result = null;
			try
			{
				result = new ChromeSessionFactory().Create(chromeSessionInfo.WebSocketDebuggerUrl);
				_ = result.SendAsync<MasterDevs.ChromeDevTools.Protocol.Chrome.DOM.EnableCommand>().Result;
				_ = result.SendAsync<MasterDevs.ChromeDevTools.Protocol.Chrome.Network.EnableCommand>().Result;
				_ = result.SendAsync<MasterDevs.ChromeDevTools.Protocol.Chrome.Page.EnableCommand>().Result;
				_ = result.SendAsync<MasterDevs.ChromeDevTools.Protocol.Chrome.Runtime.EnableCommand>().Result;
			}
			catch (Exception ex)
			{
				Console.WriteLine(System.Reflection.MethodBase.GetCurrentMethod().Name + " error - " + ex.Message);
			}
			return result;
		}

		public static  List<ProcessData> GetPortMappings()
		{
			return _GetNetStatPorts();
		}

		private static  List<ProcessData> _GetNetStatPorts()
		{
			List<ProcessData> list = new List<ProcessData>();
			try
			{
				using (Process process = new Process())
				{
					process.StartInfo = new ProcessStartInfo
					{
						FileName = "netstat.exe",
						Arguments = "-a -n -o",
						WindowStyle = ProcessWindowStyle.Hidden,
						UseShellExecute = false,
						RedirectStandardOutput = true,
						CreateNoWindow = true
					};
					process.Start();
					StreamReader standardOutput = process.StandardOutput;
					string[] array = Regex.Split(standardOutput.ReadToEnd(), "\\r\\n");
					foreach (string text in array)
					{
						string[] array2 = Regex.Split(text, "\\s+");
						// Requiring more than four fields skips blank lines and the header lines.
						if (array2.Length > 4 && (array2[1].Equals("UDP") || array2[1].Equals("TCP")))
						{
							string s = Regex.Replace(array2[2], "\\[(.*?)\\]", "0.0.0.0").Split(':')[1];
							try
							{
								list.Add(new ProcessData(int.Parse((array2[1] == "UDP") ? array2[4] : array2[5]), array2[1], int.Parse(s)));
							}
							catch (Exception)
							{
								// A row whose pid or port does not parse is logged and skipped.
								Console.WriteLine("Could not convert the following NetStat row to a Process to Port mapping.");
								Console.WriteLine(text);
							}
						}
					}
				}
			}
			catch (Exception ex2)
			{
				Console.WriteLine(ex2.Message);
			}
			return list;
		}
	}
}
