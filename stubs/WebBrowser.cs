// Stand-in for the Internet Explorer WebBrowser control, which never loads a page under Mono; compiled into
// the program only when not on Windows. It has only what CodeHtmlPrinter calls: Print() writes the page into
// a new file in the folder "printed" of the current directory (the paper).
using System;
using System.IO;
using System.Windows.Forms;

namespace VPrintServer
{
    public class WebBrowser : IDisposable
    {
        public class HtmlDocument
        {
            public string Text = "";

            public void Write(string text)
            {
                Text += text;
            }
        }

        public event WebBrowserDocumentCompletedEventHandler DocumentCompleted;

        public HtmlDocument Document { get; } = new HtmlDocument();

        public Uri Url
        {
            set { DocumentCompleted?.Invoke(this, new WebBrowserDocumentCompletedEventArgs(value)); }
        }

        public void Print()
        {
            Directory.CreateDirectory("printed");
            File.WriteAllText(Path.Combine("printed", DateTime.Now.Ticks + ".html"), Document.Text);
        }

        public void Dispose()
        {
        }
    }
}
