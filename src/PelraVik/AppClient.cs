/*
 * Provides one process-wide client for a remote service: it logs in and then keeps the session
 * alive. LoginAsync posts the credentials together with a per-instance guid. On success it
 * decrypts the returned payload and stores the remaining time, VIP level, virtual-mode limit and
 * site URL. StartKeepAlive then pings every 20 seconds with the same guid. Each successful reply
 * refreshes RemainedTime and may raise RealTimeMessageReceived. A failed reply raises
 * ErrorCodeChanged and disposes the timer. Events raised from the timer arrive on thread-pool
 * threads.
 */
using F4U.Common;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PelraVik;

public sealed class AppClient
{
    /// <summary>
    /// The constructor is private, so this field holds the only instance.
    /// </summary>
    private static readonly AppClient _instance = new AppClient();

    public static AppClient Instance => _instance;

    public event EventHandler<AutoPlex.Auth.ErrorCodeChangedEventArgs> ErrorCodeChanged;
    public event System.Action<object, string> RealTimeMessageReceived;
    public event System.Action<object, uint> RemainedTimeChanged;
    public event System.Action<object, bool> VirtualModeAllowedChanged;

    public HttpClientEx ApiClient;
    private uint remainedTime;
    private int vipLevel;
    private uint virtualModeLimit;
    public string userId;
    public string password;
    private string pendingMessage;
    private string sessionKey = "";
    public string siteUrl = "";
    /// <summary>
    /// The guid is created once per instance and sent with both the login and every keep-alive. The
    /// server can therefore match the two.
    /// </summary>
    private string guid = System.Guid.NewGuid().ToString();
    private System.Threading.Timer keepAliveTimer;
    private System.Threading.Timer secondaryTimer;
    private int counter;


    private AppClient()
    {
        ApiClient = new HttpClientEx();
    }

    /// <summary>
    /// RemainedTimeChanged is raised only when the value actually changes. Assigning the same
    /// number raises nothing.
    /// </summary>
    public uint RemainedTime
    {
        get
        {
            return remainedTime;
        }
        private set
        {
            if (value == remainedTime)
            {
                return;
            }

            remainedTime = value;
            System.Action<object, uint> remainedTimeChanged = RemainedTimeChanged;
            if (remainedTimeChanged == null)
            {
                return;
            }

            remainedTimeChanged(this, value);
        }
    }

    /// <summary>
    /// Write-only. It forwards the base address to ApiClient and does nothing if ApiClient is null.
    /// </summary>
    public string MainUrl
    {
        set
        {
            if (ApiClient == null)
            {
                return;
            }

            ApiClient.MainUrl = value;
        }
    }

    public int VipLevel => vipLevel;

    private void SetVirtualModeLimit(uint value)
    {
        if (value == virtualModeLimit)
        {
            return;
        }

        virtualModeLimit = value;
    }

    /// <summary>
    /// The limit is set only by LoginAsync. A failed or missing flag, or a flagged limit of zero or
    /// below, gives 0 and disallows the mode.
    /// </summary>
    public bool VirtualModeAllowed
    {
        get
        {
            return virtualModeLimit != 0;
        }
    }

    /// <summary>
    /// A second call does nothing while a timer exists. The first ping fires 20 seconds after the
    /// call and then repeats every 20 seconds.
    /// </summary>
    public void StartKeepAlive()
    {
        if (keepAliveTimer != null)
        {
            return;
        }

        keepAliveTimer = new System.Threading.Timer(SendKeepAlive, null, 20000, 20000);
    }

    /// <summary>
    /// The status stays CannotConnect when there is no response or the response is not HTTP 200. It
    /// becomes InvalidServer when a request or JSON read throws, for example because the result,
    /// message or remained property is missing.
    /// </summary>
    private async void SendKeepAlive(object state)
    {
        AppErrorCode status = AppErrorCode.CannotConnect;
        string realTimeMessage = "";
        try
        {
            // The guid is wrapped in a JSON object, and that JSON string is sent as the single
            // entry of the request dictionary. LoginAsync builds its request the same way.
            string json2 = System.Text.Json.JsonSerializer.Serialize(new Dictionary<string, string> { { "wid", guid } });
            Dictionary<string, string> dictionary = new Dictionary<string, string> { { AppStartup.DecodeString(1362), json2 } };
            HttpResponseEx httpResponseEx = await ApiClient.SendRequestAsync(RequestType.POST, AppStartup.DecodeString(1376), dictionary);
            if (httpResponseEx != null && httpResponseEx.StatusCode == System.Net.HttpStatusCode.OK)
            {
                System.Text.Json.JsonDocument jsonDocument = await httpResponseEx.DeserializeToJsonAsync();
                System.Text.Json.JsonElement? rootElement = jsonDocument?.RootElement;
                System.Text.Json.JsonElement valueOrDefault = rootElement.GetValueOrDefault();
                valueOrDefault = valueOrDefault.GetProperty("result");
                status = (AppErrorCode)valueOrDefault.GetInt32();
                if (status == AppErrorCode.Success)
                {
                    valueOrDefault = rootElement.GetValueOrDefault();
                    valueOrDefault = valueOrDefault.GetProperty("message");
                    realTimeMessage = valueOrDefault.GetString();
                    AppClient appClient = this;
                    valueOrDefault = rootElement.GetValueOrDefault();
                    valueOrDefault = valueOrDefault.GetProperty("remained");
                    appClient.RemainedTime = valueOrDefault.GetUInt32();
                }
            }
        }
        catch (System.Exception)
        {
            status = AppErrorCode.InvalidServer;
        }

        if (status != AppErrorCode.Success)
        {
            EventHandler<AutoPlex.Auth.ErrorCodeChangedEventArgs> errorCodeChanged = ErrorCodeChanged;
            if (errorCodeChanged != null)
            {
                errorCodeChanged(this, new AutoPlex.Auth.ErrorCodeChangedEventArgs(status));
            }

            // Disposing the timer stops further pings. The field is not cleared, so StartKeepAlive
            // returns early after this.
            keepAliveTimer?.Dispose();
        }
        else
        {
            // A message is raised once: only a non-empty one that differs from the last.
            if (realTimeMessage == string.Empty || realTimeMessage == pendingMessage)
            {
                return;
            }

            pendingMessage = realTimeMessage;

            System.Action<object, string> realTimeMessageReceived = RealTimeMessageReceived;
            if (realTimeMessageReceived != null)
            {
                realTimeMessageReceived(this, realTimeMessage);
            }
        }
    }

    /// <summary>
    /// Returns InvalidParameter when no API client exists. Otherwise it returns the result code
    /// read from the response, CannotConnect when there is no HTTP 200 reply, or InvalidServer on
    /// any exception. force picks one of two encoded flag values.
    /// </summary>
    public async Task<AppErrorCode> LoginAsync(string id, string password, bool force = false)
    {
        if (ApiClient == null)
        {
            return AppErrorCode.InvalidParameter;
        }

        string text = System.Text.Json.JsonSerializer.Serialize(new Dictionary<string, string>
        {
            { AppStartup.DecodeString(1502), id },
            { AppStartup.DecodeString(1522), password },
            { AppStartup.DecodeString(1542), force ? AppStartup.DecodeString(1562) : AppStartup.DecodeString(1556) },
            { "guid", guid }
        });
        if (string.IsNullOrEmpty(text))
        {
            return AppErrorCode.InvalidParameter;
        }

        Dictionary<string, string> dictionary = new Dictionary<string, string> { { AppStartup.DecodeString(1362), text } };
        AppErrorCode status = AppErrorCode.CannotConnect;
        try
        {
            HttpResponseEx httpResponseEx = await ApiClient.SendRequestAsync(RequestType.POST, AppStartup.DecodeString(1568), dictionary);
            if (httpResponseEx != null && httpResponseEx.StatusCode == System.Net.HttpStatusCode.OK)
            {
                System.Text.Json.JsonDocument jsonDocument = await httpResponseEx.DeserializeToJsonAsync();
                System.Text.Json.JsonElement? rootElement = jsonDocument?.RootElement;
                // The result code arrives as a string and is parsed with int.Parse. A missing or
                // non-numeric value throws, and the catch turns that into InvalidServer.
                int result = int.Parse(rootElement?.GetProperty(AppStartup.DecodeString(1014)).GetString() ?? "");
                System.Text.Json.JsonElement valueOrDefault;
                if ((status = (AppErrorCode)result) == AppErrorCode.Success)
                {
                    sessionKey = rootElement?.GetProperty(AppStartup.DecodeString(1582)).GetString() ?? "";
                    // The field holds two parts joined by a separator. The first part is passed as
                    // the key argument together with the session key to decrypt the second part. A
                    // value with no separator throws when parts[1] is read.
                    string[] parts = (rootElement?.GetProperty(AppStartup.DecodeString(1030)).GetString() ?? "").Split(AppStartup.DecodeString(1596));
                    string key = parts[0];
                    string payload = CryptoHelper.DecryptAes(parts[1], sessionKey, key);
                    System.Text.Json.JsonElement? payloadElement = System.Text.Json.JsonDocument.Parse(payload)?.RootElement;
                    if (!uint.TryParse(payloadElement?.GetProperty(AppStartup.DecodeString(1400)).GetString(), out var remained))
                    {
                        remainedTime = 0u;
                    }

                    RemainedTime = remained;
                    if (!int.TryParse(payloadElement?.GetProperty(AppStartup.DecodeString(1420)).GetString(), out vipLevel))
                    {
                        vipLevel = 0;
                    }

                    // The flag and the limit combine as follows. Flag "0" gives uint.MaxValue, so
                    // the mode is allowed with no limit. Flag "1" with limit "30" gives 30. Flag
                    // "1" with limit "-5" is clamped to 0, so the mode is not allowed.
                    if (!int.TryParse(payloadElement?.GetProperty(AppStartup.DecodeString(1430)).GetString(), out var virtualFlag))
                    {
                        SetVirtualModeLimit(0u);
                    }
                    else if (virtualFlag != 0)
                    {
                        if (int.TryParse(payloadElement?.GetProperty(AppStartup.DecodeString(1456)).GetString(), out var virtualLimit))
                        {
                            SetVirtualModeLimit((uint)Math.Max(0, virtualLimit));
                        }
                        else
                        {
                            SetVirtualModeLimit(0u);
                        }
                    }
                    else
                    {
                        SetVirtualModeLimit(uint.MaxValue);
                    }

                    // The credentials and site URL are stored only after a successful login. A
                    // failed attempt leaves the earlier values in place.
                    userId = id;
                    this.password = password;
                    AppClient appClient = this;
                    valueOrDefault = payloadElement.GetValueOrDefault();
                    appClient.siteUrl = valueOrDefault.GetProperty("site").GetString();
                }
            }
        }
        catch (System.Exception)
        {
            status = AppErrorCode.InvalidServer;
        }

        return status;
    }
}
