using System;
using System.Linq;
using LanlaZa.DesignServiceApplication.Integration.Models;
using LanlaZa.DesignServiceApplication.Utils;

namespace LanlaZa.DesignServiceApplication.Forms.ViewModels
{
  /// <summary>
  /// View Model for the row of Download orders. Is the source of common binding properties for the related controls
  /// </summary>
  public class DownloadOrderRowViewModel : NotificationViewModel
  {
    /// <summary>
    /// Statuses from which a design is complete enough to download; any other status keeps the row
    /// disabled even with a valid link.
    /// </summary>
    private static readonly DesignServiceStatus[] _availableStatusesForDownloading = 
    {
      DesignServiceStatus.ready_for_download,
      DesignServiceStatus.sent_to_manufacturer,
      DesignServiceStatus.at_manufacturer,
      DesignServiceStatus.shipped,
      DesignServiceStatus.manufacturing_hold,
      DesignServiceStatus.complete,
      DesignServiceStatus.closed
    };

    private DesignServiceStatus _status;
    private string _internalStatus;
    private bool _isInternalError;
    private string _designServiceError;
    private bool _isSelected;
    private DownloadLinkResult _downloadLinkResult;

    /// <summary>
    /// Constructor requires OrderId
    /// </summary>
    /// <param name="orderId">The id of the order</param>
    public DownloadOrderRowViewModel(string orderId)
    {
      OrderId = orderId;
    }
    
    /// <summary>
    /// Get the id of the order
    /// </summary>
    public string OrderId { get; }

    /// <summary>
    /// Get\Set the Design Status of the order
    /// </summary>
    public DesignServiceStatus Status
    {
      get => _status;
      set
      {
        if (_status == value) return;
        _status = value;
        OnPropertyChanged(nameof(Status));
        // Eligibility and display text derive from the status and have no setters, so their change
        // notifications must be raised here.
        OnPropertyChanged(nameof(IsEnabledForDownloading));
        OnPropertyChanged(nameof(DisplayDesignServiceStatus));
      }
    }

    /// <summary>
    /// Get the Display Design Service status (can be Design Status or Error)
    /// </summary>
    public string DisplayDesignServiceStatus => HasDesignServiceError ? DesignServiceError : Utilities.DsStatusDescription(_status);

    /// <summary>
    /// Get\Set the Internal status
    /// </summary>
    public string InternalStatus
    {
      get => _internalStatus;
      set
      {
        if (_internalStatus == value) return;
        _internalStatus = value;
        OnPropertyChanged(nameof(InternalStatus));
      }
    }

    /// <summary>
    /// Get\Set Flag if the internal status is an Error
    /// </summary>
    public bool IsInternalError
    {
      get => _isInternalError;
      set
      {
        if (_isInternalError == value) return;
        _isInternalError = value;
        OnPropertyChanged(nameof(IsInternalError));
      }
    }

    /// <summary>
    /// Get\Set the Design Service error
    /// </summary>
    public string DesignServiceError
    {
      get => _designServiceError;
      set
      {
        if (_designServiceError == value) return;
        _designServiceError = value;
        OnPropertyChanged(nameof(DesignServiceError));
        // A non-empty error disables downloading and replaces the displayed status, so all three
        // dependent properties are raised.
        OnPropertyChanged(nameof(IsEnabledForDownloading));
        OnPropertyChanged(nameof(HasDesignServiceError));
        OnPropertyChanged(nameof(DisplayDesignServiceStatus));
      }
    }

    /// <summary>
    /// Get flag if this item has Error status
    /// </summary>
    public bool HasDesignServiceError => !string.IsNullOrEmpty(DesignServiceError);

    /// <summary>
    /// Get\Set the flag if this item is now selected for download
    /// </summary>
    public bool IsSelected
    {
      get => _isSelected;
      set
      {
        // Only selecting is guarded; deselecting is always allowed, so a row that lost eligibility
        // can still be cleared. The check runs before the equality test, so re-setting true on a
        // disabled row also throws.
        if (!IsEnabledForDownloading && value) throw new InvalidOperationException("Unable to download");

        if (_isSelected == value) return;
        _isSelected = value;
        OnPropertyChanged(nameof(IsSelected));
      }
    }

    /// <summary>
    /// Get\Set the Download Link info
    /// </summary>
    public DownloadLinkResult DownloadLinkResult
    {
      get => _downloadLinkResult;
      set
      {
        // Reference comparison, so an equal but new result object is still stored and re-evaluates
        // eligibility and errors.
        if (_downloadLinkResult == value) return;
        _downloadLinkResult = value;
        // An error in the link is copied into the internal status, so the row shows it without a
        // separate call. Setting a link without an error does not clear an earlier internal error.
        if (_downloadLinkResult?.HasError ?? false)
        {
          SetInternalError(_downloadLinkResult.ErrorMessage);
        }
        OnPropertyChanged(nameof(DownloadLinkResult));
        // Eligibility depends on the link, so bindings must re-read it whenever the link changes.
        OnPropertyChanged(nameof(IsEnabledForDownloading));
      }
    }

    private byte _downloadProgressPercentage;
    /// <summary>
    /// Get\Set the download progress in Percentage
    /// </summary>
    public byte DownloadProgressPercentage
    {
      get => _downloadProgressPercentage;
      set
      {
        if (value == _downloadProgressPercentage) return;
        _downloadProgressPercentage = value;
        OnPropertyChanged(nameof(DownloadProgressPercentage));
      }
    }

    /// <summary>
    /// Get flag if this item is Enabled For Downloading
    /// </summary>
    public bool IsEnabledForDownloading => 
      _availableStatusesForDownloading.Contains(Status)
      && DownloadLinkResult?.HasError == false
      && !HasDesignServiceError;

    /// <summary>
    /// Is Used for set the Internal Error
    /// </summary>
    /// <param name="errorMessage">The error to be handled/displayed</param>
    public void SetInternalError(string errorMessage)
    {
      // The flag is set before the text, so a handler reacting to the status text already sees it
      // as an error.
      IsInternalError = true;
      InternalStatus = errorMessage;
    }

    /// <summary>
    /// Is used for set the Custom Status
    /// </summary>
    /// <param name="customStatus">The custom status to be displayed</param>
    public void SetInternalStatus(string customStatus)
    {
      IsInternalError = false;
      InternalStatus = customStatus;
    }

    /// <summary>
    /// Get the Order Hash by OrderID
    /// </summary>
    public override int GetHashCode()
    {
      // Hash and equality use only OrderId, so rows for the same order are equal regardless of
      // status or progress; OrderId must not be null here.
      return OrderId.GetHashCode();
    }
    /// <summary>
    /// Check if a given object equals the current instance
    /// </summary>
    public override bool Equals(object obj)
    {
      if (!(obj is DownloadOrderRowViewModel downloadOrderRowViewModel)) return false;
      return downloadOrderRowViewModel.OrderId == OrderId;
    }
  }
}
