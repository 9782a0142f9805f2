using System;
using System.IO;
using System.Windows.Forms;
using TALSADEX.Office;

namespace TALSADEX.Office.Example
{
    /// <summary>
    /// Example host: a window with MSWordControl, or MSExcelControl for a spreadsheet, on the file
    /// given on the command line.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("Usage: OfficeExample.exe file.docx|file.xlsx");
                return;
            }
            string file = Path.GetFullPath(args[0]);
            bool excel = file.EndsWith(".xls", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase);
            Form form = new Form { Text = "Office example - " + Path.GetFileName(file), Width = 800, Height = 600 };
            Label status = new Label { Dock = DockStyle.Bottom, Height = 24 };
            ToolStrip tools = new ToolStrip();
            MSWordControl word = excel ? null : new MSWordControl { Dock = DockStyle.Fill };
            MSExcelControl book = excel ? new MSExcelControl { Dock = DockStyle.Fill } : null;
            Control control = excel ? (Control)book : word;
            Func<string> name = () => excel ? book.Document?.FullName : word.Document?.FullName;
            EventHandler opened = (s, e) => status.Text = "DocumentOpened: " + name();
            Action<string> open = path =>
            {
                try
                {
                    if (excel)
                        book.TargetFile = path;
                    else
                        word.TargetFile = path;
                    if (string.IsNullOrEmpty(path))
                        status.Text = name() ?? "no document";
                    // the Word control keeps a load's error to itself: its document is then not the file
                    else if (name() != path)
                        throw new IOException(path + " was not loaded");
                }
                catch (Exception ex)
                {
                    status.Text = "Not opened: " + ex.Message;
                }
            };
            tools.Items.Add("Open", null, (s, e) => open(file));
            if (!excel)
                tools.Items.Add("New", null, (s, e) => open(""));
            tools.Items.Add("Close", null, (s, e) => open(null));
            tools.Items.Add("Save", null, (s, e) =>
            {
                // screen updating stays off while the document is written
                try
                {
                    if (excel)
                    {
                        book.BanUpdating();
                        book.Document.Save();
                        book.Update();
                    }
                    else
                    {
                        word.BanUpdating();
                        word.Document.Save();
                        word.Update();
                    }
                    status.Text = "Saved " + name();
                }
                catch (Exception ex)
                {
                    status.Text = "Not saved: " + ex.Message;
                }
            });
            if (excel)
                book.DocumentOpened += opened;
            else
                word.DocumentOpened += opened;
            form.Controls.Add(control);
            form.Controls.Add(tools);
            form.Controls.Add(status);
            form.Shown += (s, e) => open(file);
            form.Activated += (s, e) =>
            {
                if (excel)
                    book.Activate();
                else
                    word.Activate();
            };
            // closing the form disposes the control, which quits the editor
            Application.Run(form);
        }
    }
}
