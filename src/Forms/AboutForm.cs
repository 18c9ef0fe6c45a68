/*
 * Builds a fixed-size About dialog entirely in code. A one-column table stacks a read-only rich
 * text box filled from an embedded RTF resource, the plug-in version, a text label, a flow of link
 * parts and a Close button. The link parts come from a LinkDescriptionParser. A part without a URI
 * becomes a plain label, and a part with one becomes a clickable link that opens it.
 */
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using LanlaZa.DesignServiceApplication.Utils;

namespace LanlaZa.DesignServiceApplication.Forms
{
    /// <summary>
    /// Shows the embedded About text, the plug-in version and the links of the link description.
    /// </summary>
    internal class AboutForm : Form
    {
        public AboutForm()
        {
            Text = ResourceStrings.BtnCaptionAbout;
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = MaximizeBox = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Padding = new Padding(10);

            var layout = new TableLayoutPanel { AutoSize = true, ColumnCount = 1, Dock = DockStyle.Fill };

            // Borderless and in the form's back colour, so the RTF reads as part of the dialog
            // rather than as an input box.
            var aboutInfo = new RichTextBox { ReadOnly = true, TabStop = false, Size = new Size(480, 80), BorderStyle = BorderStyle.None, BackColor = BackColor };
            // The resource name is the Consts namespace followed by the configured name, and the
            // whole stream is read into Rtf.
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(typeof(Consts).Namespace + Consts.ResourceNameAboutInfo))
            using (var reader = new StreamReader(stream))
                aboutInfo.Rtf = reader.ReadToEnd();
            layout.Controls.Add(aboutInfo);

            layout.Controls.Add(new Label { Text = Utilities.GetPluginVersion(), AutoSize = true });
            layout.Controls.Add(new Label { Text = ResourceStrings.AboutText, AutoSize = true, MaximumSize = new Size(480, 0) });

            // A maximum width of 480 with height 0 makes the panel wrap parts onto new lines at
            // 480 pixels while its height grows freely.
            var links = new FlowLayoutPanel { AutoSize = true, MaximumSize = new Size(480, 0) };
            foreach (var part in new LinkDescriptionParser().LinkDescription)
            {
                if (string.IsNullOrEmpty(part.Uri))
                {
                    // Zero margins keep text and link parts side by side, so they read as one
                    // running sentence.
                    links.Controls.Add(new Label { Text = part.Text, AutoSize = true, Margin = Padding.Empty });
                    continue;
                }
                var link = new LinkLabel { Text = part.Text, AutoSize = true, Margin = Padding.Empty };
                // A new LinkLabel has one link spanning its whole text. Storing the URI on that
                // link lets the handler read it back from the event args.
                link.Links[0].LinkData = part.Uri;
                link.LinkClicked += (sender, args) => Utilities.OpenLink((string)args.Link.LinkData);
                links.Controls.Add(link);
            }
            layout.Controls.Add(links);

            var close = new Button { Text = ResourceStrings.BtnCaptionClose, DialogResult = DialogResult.OK, Anchor = AnchorStyles.Right, AutoSize = true };
            layout.Controls.Add(close);
            // Close answers both Enter and Esc, and its DialogResult ends ShowDialog.
            AcceptButton = CancelButton = close;
            Controls.Add(layout);
        }
    }
}
