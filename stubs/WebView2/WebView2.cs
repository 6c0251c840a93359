/*
 * Stand-in for the WebView2 WinForms control (namespace Microsoft.Web.WebView2.WinForms), used in
 * place of the Microsoft.Web.WebView2 package when QuameRio is not built on Windows; see
 * CoreWebView2.cs. It shows an address box, the page's text, a box for the web messages the page
 * would post, and the messages QuameRio posted to the page.
 */
using System.ComponentModel;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.WinForms;

public class WebView2 : Control
{
    readonly TextBox address = new() { Dock = DockStyle.Fill };
    readonly TextBox page = new() { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
    readonly TextBox message = new() { Dock = DockStyle.Fill };
    readonly ListBox posted = new() { Dock = DockStyle.Bottom, Height = 90 };
    Uri? source;

    public WebView2()
    {
        Controls.Add(page);
        Controls.Add(Bar(DockStyle.Top, address, "Go", () => CoreWebView2?.Navigate(address.Text)));
        Controls.Add(Bar(DockStyle.Bottom, message, "Post web message", () => CoreWebView2?.ReceiveWebMessage(message.Text)));
        Controls.Add(posted);
    }

    public CoreWebView2? CoreWebView2 { get; private set; }

    /// <summary>
    /// The current page; setting it navigates once the browser is ready.
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public Uri? Source
    {
        get => CoreWebView2 is null ? source : new Uri(CoreWebView2.Source);
        set
        {
            source = value;
            if (value is not null) CoreWebView2?.Navigate(value.AbsoluteUri);
        }
    }

    public async Task EnsureCoreWebView2Async(CoreWebView2Environment? environment = null)
    {
        if (CoreWebView2 is not null) return;
        environment ??= await CoreWebView2Environment.CreateAsync();
        CoreWebView2 = new(environment, text => { page.Text = text; address.Text = CoreWebView2?.Source; }, json => posted.Items.Insert(0, "Posted to the page: " + json));
        if (source is not null) CoreWebView2.Navigate(source.AbsoluteUri);
    }

    public void Reload() => CoreWebView2?.Reload();

    static TableLayoutPanel Bar(DockStyle dock, TextBox box, string text, Action click)
    {
        var button = new Button { Text = text, AutoSize = true };
        button.Click += (_, _) => click();
        var bar = new TableLayoutPanel { Dock = dock, Height = 32, ColumnCount = 2 };
        bar.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
        bar.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        bar.Controls.Add(box);
        bar.Controls.Add(button);
        return bar;
    }
}
