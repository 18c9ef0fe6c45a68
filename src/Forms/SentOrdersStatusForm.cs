/*
 * Modal report of an upload. It shows one list line per sent order, with its name, a status text
 * and the service's description. Below the list are a link that opens the design service's site
 * and a Close button.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using LanlaZa.DesignServiceApplication.Utils;

namespace LanlaZa.DesignServiceApplication.Forms
{
    /// <summary>
    /// Lists what the design service answered for each order sent, with a link to the page where the
    /// lab completes its orders.
    /// </summary>
    internal class SentOrdersStatusForm : Form
    {
        public SentOrdersStatusForm(IEnumerable<SentOrdersInfo> sentOrders)
        {
            Text = ResourceStrings.SentOrdersStatusFormTitle;
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = MaximizeBox = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Padding = new Padding(10);

            var layout = new TableLayoutPanel { AutoSize = true, ColumnCount = 1, Dock = DockStyle.Fill };
            layout.Controls.Add(new Label { Text = ResourceStrings.SentOrdersStatusLabel, AutoSize = true });

            // A detail view whose columns of 140, 120 and 480 pixels fit inside the 760-pixel
            // list.
            var list = new ListView { View = View.Details, FullRowSelect = true, Size = new Size(760, 200) };
            list.Columns.Add(ResourceStrings.SentOrdersStatusColOrderName, 140);
            list.Columns.Add(ResourceStrings.SentOrdersStatusColStatus, 120);
            list.Columns.Add(ResourceStrings.SentOrdersStatusColMessage, 480);
            // The sequence is enumerated once, here, while the list is built.
            foreach (var info in sentOrders)
                list.Items.Add(new ListViewItem(new[] { info.OrderName, StatusText(info), info.Description }));
            layout.Controls.Add(list);

            var link = new LinkLabel { Text = ResourceStrings.SentOrdersStatusLinkInfo, AutoSize = true };
            // Opens the same address that ActionSendOrdersToDesignCenter opens after this dialog
            // closes.
            link.LinkClicked += (sender, args) => Utilities.OpenLink(Consts.DesignServiceServerUrl);
            layout.Controls.Add(link);

            var close = new Button { Text = ResourceStrings.BtnCaptionClose, DialogResult = DialogResult.OK, Anchor = AnchorStyles.Right, AutoSize = true };
            layout.Controls.Add(close);
            // Close answers both Enter and Esc, and its DialogResult ends ShowDialog.
            AcceptButton = CancelButton = close;
            Controls.Add(layout);
        }

        /// <summary>
        /// A status id of 0 maps to accepted and 1 to rejected; any other value, such as 2 or -1,
        /// maps to a sending problem.
        /// </summary>
        private static string StatusText(SentOrdersInfo info) => info.OrderStatusId switch
        {
            0 => ResourceStrings.Accepted,
            1 => ResourceStrings.Rejected,
            _ => ResourceStrings.SendingProblem
        };
    }
}
