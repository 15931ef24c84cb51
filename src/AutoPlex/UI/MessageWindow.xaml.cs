using Microsoft.Web.WebView2.Core;
using System.ComponentModel;
using System.IO;
using System.Windows;

namespace AutoPlex.UI;

public partial class MessageWindow : Window
{
    /// <summary>
    /// Single shared window. Closing only hides it, so this one instance can be shown again for
    /// every message.
    /// </summary>
    public static MessageWindow Instance { get; } = new MessageWindow();

    bool bInit = false;

    public MessageWindow()
    {
        this.InitializeComponent();
    }

    async Task InitializeWebView2Async(string html)
    {
        await WebviewControl.EnsureCoreWebView2Async(null);

        if (WebviewControl.CoreWebView2 is not null)
        {
            WebviewControl.Source = new Uri($"{Path.GetFullPath(AppConfig.Webview2Path)}");
            // The page's ShowMessage script exists only once navigation has finished, so the
            // messages that come before are delivered from here. Later calls go straight through
            // the bInit path.
            WebviewControl.NavigationCompleted += async (sender, e) =>
            {
                this.bInit = true;
                await this.ShowMessage(html);
            };
        }
    }

    async Task ShowMessage(string html)
    {
        if (WebviewControl.CoreWebView2 is null)
        {
            return;
        }

        // The HTML goes into the script as a JSON string, which escapes its quotes, backslashes
        // and line breaks.
        await WebviewControl.ExecuteScriptAsync($"ShowMessage({System.Text.Json.JsonSerializer.Serialize(html)})");
    }

    public async Task ShowMessage(string html, Window? parent)
    {
        this.Title = $"{Localization.Translate("Message")}";
        if (parent is not null)
        {
            this.Left = parent.Left + parent.Width / 2 - this.Width / 2;
            this.Top = parent.Top + parent.Height / 2 - this.Height / 2;
            this.Owner = parent;
        }

        if (!this.IsVisible)
        {
            this.Show();
        }

        if (this.bInit)
        {
            await this.ShowMessage(html);
        }
        else
        {
            await this.InitializeWebView2Async(html);
        }
    }

    private void Window_Closing(object sender, CancelEventArgs e)
    {
        // A closed WPF window cannot be shown again, and the static Instance must stay usable, so
        // the close is cancelled and the window is hidden.
        e.Cancel = true;
        this.Visibility = Visibility.Hidden;
    }
}
