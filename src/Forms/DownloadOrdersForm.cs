/*
 * On load and on Refresh, the location id and the rows are fetched off the UI thread, host
 * statuses are updated, and the grid is rebuilt from the row view models. Grid rows match view
 * models by index in _rows. The form listens to each row's PropertyChanged and repaints only that
 * row, posting to the UI thread when needed. While a download runs, Refresh and Download are
 * disabled, ticks are locked and closing asks first. A confirmed close cancels the download, and
 * the form closes once the download ends.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using LanlaZa.DesignServiceApplication.Forms.ViewModels;
using LanlaZa.DesignServiceApplication.Integration.Abstract;
using LanlaZa.DesignServiceApplication.Utils;

namespace LanlaZa.DesignServiceApplication.Forms
{
    /// <summary>
    /// Lists the orders of the design service, one row each, and downloads the ticked ones into
    /// their orders. The rows change on worker threads; the grid shows them on the dialog's thread.
    /// </summary>
    internal class DownloadOrdersForm : Form
    {
        /// <summary>
        /// Index of the tick-box column. UpdateRow addresses the other columns by the fixed indexes
        /// 1 to 4, in the order they are added.
        /// </summary>
        private const int ColumnSelected = 0;

        private readonly IOrdersDownloader _downloader;
        private readonly IOrderService _orderService;
        private readonly IDesignServiceAuthentication _authentication;
        private readonly DataGridView _grid;
        private readonly Label _loadingLabel;
        private readonly Button _refreshButton;
        private readonly Button _downloadButton;
        /// <summary>
        /// Starts empty so ShowRows can unhook handlers, and DownloadSelectedRows can filter,
        /// before any load has finished.
        /// </summary>
        private DownloadOrderRowViewModel[] _rows = new DownloadOrderRowViewModel[0];
        /// <summary>
        /// Set by each load and reused when the listed rows are downloaded.
        /// </summary>
        private string _locationId;
        /// <summary>
        /// Non-null only while a download runs; ToggleRow and OnFormClosing treat that as the busy
        /// sign.
        /// </summary>
        private CancellationTokenSource _downloading;
        /// <summary>
        /// Set when the user confirms closing mid-download; DownloadSelectedRows then closes the
        /// form once the download ends.
        /// </summary>
        private bool _closeAfterDownload;

        public DownloadOrdersForm(IOrdersDownloader downloader, IOrderService orderService, IDesignServiceAuthentication authentication)
        {
            _downloader = downloader;
            _orderService = orderService;
            _authentication = authentication;

            Text = ResourceStrings.DownloadOrdersFromDesignServiceTitle;
            StartPosition = FormStartPosition.CenterScreen;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Padding = new Padding(10);

            var layout = new TableLayoutPanel { AutoSize = true, ColumnCount = 1, Dock = DockStyle.Fill };
            _loadingLabel = new Label { Text = ResourceStrings.LoadingLabel, AutoSize = true };
            layout.Controls.Add(_loadingLabel);

            // The whole grid is read-only: ticking goes through ToggleRow on content clicks, not
            // through cell editing.
            _grid = new DataGridView
            {
                Size = new Size(720, 260),
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                ReadOnly = true,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                RowHeadersVisible = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect
            };
            // A FillWeight of 15, against the default 100 of the other columns, keeps the tick
            // column narrow under Fill sizing.
            _grid.Columns.Add(new DataGridViewCheckBoxColumn { FillWeight = 15 });
            _grid.Columns.Add("OrderId", ResourceStrings.HeaderOrderId);
            _grid.Columns.Add("DesignServiceStatus", ResourceStrings.HeaderDesignServiceStatus);
            _grid.Columns.Add("InternalStatus", ResourceStrings.HeaderInternalStatus);
            _grid.Columns.Add("DownloadProgress", ResourceStrings.HeaderDownloadProgress);
            _grid.CellContentClick += (sender, args) => ToggleRow(args.RowIndex, args.ColumnIndex);
            layout.Controls.Add(_grid);

            var buttons = new FlowLayoutPanel { AutoSize = true, Anchor = AnchorStyles.Right };
            _refreshButton = new Button { Text = ResourceStrings.BtnCaptionRefresh, AutoSize = true };
            // The awaits inside LoadRows and DownloadSelectedRows resume on the UI thread, since
            // these handlers run on it.
            _refreshButton.Click += async (sender, args) => await LoadRows();
            _downloadButton = new Button { Text = ResourceStrings.BtnCaptionDownloadSelectedOrders, AutoSize = true };
            _downloadButton.Click += async (sender, args) => await DownloadSelectedRows();
            var closeButton = new Button { Text = ResourceStrings.BtnCaptionClose, AutoSize = true };
            closeButton.Click += (sender, args) => Close();
            buttons.Controls.AddRange(new Control[] { _refreshButton, _downloadButton, closeButton });
            layout.Controls.Add(buttons);
            Controls.Add(layout);

            // Rows load when the form first loads, and Refresh reruns the same load.
            Load += async (sender, args) => await LoadRows();
            FormClosing += OnFormClosing;
        }

        /// <summary>
        /// The selected orders of the host, or with none selected the orders ready for download;
        /// each order's custom status follows what the service reports.
        /// </summary>
        private async Task LoadRows()
        {
            SetBusy(true);
            _loadingLabel.Visible = true;
            try
            {
                // Task.Run moves the authentication call off the UI thread, and the await resumes
                // back on it.
                _locationId = await Task.Run(() => _authentication.GetLocationId(CancellationToken.None));
                var selectedOrders = _orderService.GetSelectedOrders() ?? new string[0];
                // For example, three selected ids start three LoadOrder calls at once, and
                // Task.WhenAll returns their rows in the order of the ids.
                var rows = selectedOrders.Length > 0
                    ? await Task.WhenAll(selectedOrders.Select(id => Task.Run(() => _downloader.LoadOrder(_locationId, id, CancellationToken.None))))
                    : await Task.Run(() => _downloader.LoadOrders(_locationId, CancellationToken.None));
                // Rows with a design service error leave their host order's status unchanged.
                foreach (var row in rows.Where(r => !r.HasDesignServiceError))
                    _orderService.SetStatus(row.OrderId, row.Status);
                ShowRows(rows);
            }
            catch (Exception e)
            {
                // Any failure, including in authentication, is logged and shown, and the grid
                // keeps its previous rows because ShowRows isn't reached.
                Logger.Log.Error("Loading orders failed", e);
                MessageBox.Show(this, e.Message, ResourceStrings.ApplicationName);
            }
            finally
            {
                _loadingLabel.Visible = false;
                SetBusy(false);
            }
        }

        private async Task DownloadSelectedRows()
        {
            // Only ticked rows are sent; with none ticked, the method returns before anything is
            // disabled.
            var selectedRows = _rows.Where(r => r.IsSelected).ToArray();
            if (selectedRows.Length == 0) return;

            SetBusy(true);
            // Created before the await so OnFormClosing sees a download in progress.
            _downloading = new CancellationTokenSource();
            try
            {
                // The token is read here so the worker lambda never touches the field, which
                // finally clears.
                var token = _downloading.Token;
                var downloadedRows = await Task.Run(() => _downloader.DownloadOrders(_locationId, selectedRows, token));
                // Back on the UI thread after the await, each returned row's status is written to
                // its host order.
                foreach (var row in downloadedRows)
                    _orderService.SetStatus(row.OrderId, row.Status);
            }
            finally
            {
                // Clearing the field lets closing proceed without asking and makes tick boxes
                // respond again.
                _downloading.Dispose();
                _downloading = null;
                SetBusy(false);
            }
            // Reached only when DownloadOrders returned normally; Close then passes OnFormClosing
            // because _downloading is null.
            if (_closeAfterDownload) Close();
        }

        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            // With no download running, the form closes without asking.
            if (_downloading == null) return;

            // Any answer other than Yes keeps the form open and the download running.
            e.Cancel = MessageBox.Show(this, ResourceStrings.WarningCancelDownloadingOrdersLabel, ResourceStrings.ApplicationName, MessageBoxButtons.YesNo) != DialogResult.Yes;
            // A download that ended while the user was asked leaves nothing to cancel.
            if (e.Cancel || _downloading == null) return;
            // Even after Yes the close is held back: the download is cancelled, and
            // DownloadSelectedRows closes the form once it has unwound.
            e.Cancel = true;
            _closeAfterDownload = true;
            _downloading.Cancel();
        }

        /// <summary>
        /// Refresh and Download are locked together; Close stays enabled so the user can still ask
        /// to stop a download.
        /// </summary>
        private void SetBusy(bool busy) => _refreshButton.Enabled = _downloadButton.Enabled = !busy;

        private void ShowRows(DownloadOrderRowViewModel[] rows)
        {
            // The old rows' handlers are removed so their late changes don't repaint rows of the
            // new list.
            foreach (var row in _rows)
                row.PropertyChanged -= OnRowChanged;
            _rows = rows;
            _grid.Rows.Clear();
            for (var i = 0; i < _rows.Length; i++)
            {
                // The grid row is added before UpdateRow, which skips indexes past the grid's row
                // count.
                _grid.Rows.Add();
                UpdateRow(i);
                _rows[i].PropertyChanged += OnRowChanged;
            }
        }

        private void OnRowChanged(object sender, PropertyChangedEventArgs e)
        {
            // Finds the row by reference; a sender not in the current list gives -1, which
            // UpdateRow ignores.
            var index = Array.IndexOf(_rows, sender);
            // BeginInvoke posts the repaint without making the raising thread wait for the UI
            // thread.
            if (InvokeRequired)
                BeginInvoke((Action)(() => UpdateRow(index)));
            else
                UpdateRow(index);
        }

        private void UpdateRow(int index)
        {
            // Guards against -1 and against indexes that are not, or no longer, in the grid.
            if (index < 0 || index >= _grid.Rows.Count) return;
            var row = _rows[index];
            var cells = _grid.Rows[index].Cells;
            cells[ColumnSelected].Value = row.IsSelected;
            cells[1].Value = row.OrderId;
            cells[2].Value = row.DisplayDesignServiceStatus;
            cells[3].Value = row.InternalStatus;
            // Internal errors are shown in red; otherwise the default colour is set again, because
            // the cell style persists between updates.
            cells[3].Style.ForeColor = row.IsInternalError ? Color.Red : _grid.DefaultCellStyle.ForeColor;
            cells[4].Value = $"{row.DownloadProgressPercentage}%";
            // Rows that can't be downloaded are greyed with the system control colour.
            _grid.Rows[index].DefaultCellStyle.BackColor = row.IsEnabledForDownloading ? _grid.DefaultCellStyle.BackColor : SystemColors.Control;
        }

        /// <summary>
        /// A click on the tick box of a row that can be downloaded ticks or unticks it.
        /// </summary>
        private void ToggleRow(int rowIndex, int columnIndex)
        {
            // Ignores header clicks (row index -1), other columns, and any click while a download
            // runs.
            if (columnIndex != ColumnSelected || rowIndex < 0 || _downloading != null) return;
            var row = _rows[rowIndex];
            // A ticked row can always be unticked, even when it is no longer enabled for download;
            // an unticked row can be ticked only when enabled.
            if (row.IsEnabledForDownloading || row.IsSelected)
                row.IsSelected = !row.IsSelected;
        }
    }
}
