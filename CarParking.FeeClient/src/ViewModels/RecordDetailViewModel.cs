/*
 * Loads one parking record through the fee API and exposes it as bindable strings, flags and
 * bitmaps for a read-only dialog. The constructor fills all localized labels once. A caller then
 * awaits LoadAsync with a record kind and id, which maps the returned DTO into value properties,
 * derives visibility flags and starts the camera photo downloads without waiting for them. Every
 * field is a generated observable property, so each assignment notifies the bound view, and Close
 * only raises CloseRequested for a subscriber to act on.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Media.Imaging;
using CarParking.FeeClient.Configuration;
using CarParking.FeeClient.Localization;
using CarParking.FeeClient.Models;
using CarParking.FeeClient.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace CarParking.FeeClient.ViewModels;

/// <summary>
/// Read-only detail dialog for a confirmed (<c>in</c>/<c>out</c>)
/// or unsettled (<c>arrear</c>) record.
/// </summary>
public partial class RecordDetailViewModel : ViewModelBase
{
    /// <summary>
    /// Injected once and held for the view model's lifetime; _options supplies the base URL handed
    /// to RemoteImageLoader with each photo path.
    /// </summary>
    private readonly IFeeApiClient _api;
    private readonly ILocalizationService _loc;
    private readonly FeeClientOptions _options;

    public RecordDetailViewModel(
        IFeeApiClient api, ILocalizationService loc, FeeClientOptions options)
    {
        _api = api;
        _loc = loc;
        _options = options;
        // Nothing shown calls RefreshLabels again, so labels keep the strings the service returned
        // at construction.
        RefreshLabels();
    }

    /// <summary>
    /// Raised only by the Close command; subscribers decide how the dialog is dismissed.
    /// </summary>
    public event EventHandler? CloseRequested;

    /// <summary>
    /// Every label and section heading comes from a fixed localization key, so the text shown is
    /// whatever the service's indexer returns for that key.
    /// </summary>
    private void RefreshLabels()
    {
        WindowTitle = _loc["Records.DetailTitle"];
        CloseButtonText = _loc["Common.Close"];
        LabelPlate = _loc["Records.DetailPlate"];
        LabelCarType = _loc["Records.DetailCarType"];
        LabelInTime = _loc["Records.DetailInTime"];
        LabelOutTime = _loc["Records.DetailOutTime"];
        LabelInWay = _loc["Records.DetailInWay"];
        LabelOutWay = _loc["Records.DetailOutWay"];
        LabelInOperator = _loc["Records.DetailInOperator"];
        LabelOutOperator = _loc["Records.DetailOutOperator"];
        LabelInType = _loc["Records.DetailInType"];
        LabelOutType = _loc["Records.DetailOutType"];
        LabelAmount = _loc["Records.DetailAmount"];
        LabelPaid = _loc["Records.DetailPaid"];
        LabelDiscount = _loc["Records.DetailDiscount"];
        LabelFee = _loc["Records.DetailFee"];
        LabelParkingTime = _loc["Records.DetailParkingTime"];
        LabelRemark = _loc["Records.DetailRemark"];
        LabelInRemark = _loc["Records.DetailInRemark"];
        LabelInImage = _loc["Records.DetailInImage"];
        LabelOutImage = _loc["Records.DetailOutImage"];

        SectionEvidence = _loc["Records.SectionEvidence"];
        SectionIdentity = _loc["Records.SectionIdentity"];
        SectionIO = _loc["Records.SectionIO"];
        SectionFee = _loc["Records.SectionFee"];
        SectionRemark = _loc["Records.SectionRemark"];
        PreviewHint = _loc["Records.PreviewHint"];
    }

    /// <summary>
    /// The kind is compared below against "out" and "arrear" to pick sections, and the id is passed
    /// to the API unchanged.
    /// </summary>
    public async Task LoadAsync(string kind, int id)
    {
        IsBusy = true;
        // Hiding content first means a failed load never shows the view in a data state, although
        // earlier Value properties and bitmaps are not cleared.
        HasData = false;
        StatusText = "";
        try
        {
            // ConfigureAwait(true) resumes on the captured context, so the property assignments
            // after this await raise change notifications on the caller's thread.
            var (ok, err, dto) = await _api.GetRecordDetailAsync(kind, id).ConfigureAwait(true);
            if (!ok || dto is null)
            {
                // A non-blank server error is shown as is; a null or whitespace error falls back
                // to the generic localized message, and HasData stays false.
                StatusText = string.IsNullOrWhiteSpace(err)
                    ? _loc["Records.DetailLoadFail"]
                    : err;
                return;
            }

            ValuePlate = dto.DisplayCarNo;
            ValueCarType = dto.CardName;
            ValueInTime = dto.InTime;
            ValueOutTime = dto.OutTime;
            ValueInWay = dto.InWayName;
            ValueOutWay = dto.OutWayName;
            ValueInOperator = dto.InOperator;
            ValueOutOperator = dto.OutOperator;
            ValueInType = dto.InTypeName;
            ValueOutType = dto.OutTypeName;
            // Only the four money values pass through MoneyFormat; times, names and parking time
            // are shown exactly as the server sent them.
            ValueAmount = MoneyFormat.Format(dto.AmountMoney);
            ValuePaid = MoneyFormat.Format(dto.PaidMoney);
            ValueDiscount = MoneyFormat.Format(dto.DiscountMoney);
            ValueFee = MoneyFormat.Format(dto.Fee);
            ValueParkingTime = dto.ParkingTime;
            ValueRemark = dto.DisplayRemark;
            ValueInRemark = dto.DisplayInRemark;

            // Example: kind "in" with an empty OutTime and no OutImg gives false, but the same
            // kind with an OutTime set gives true.
            HasOutSection = kind is "out" or "arrear"
                || !string.IsNullOrWhiteSpace(dto.OutTime)
                || !string.IsNullOrWhiteSpace(dto.OutImg);
            // An arrear always shows the fee block, while other kinds show it only for a positive
            // fee, so an "out" record with Fee 0 hides it.
            ShowFee = kind == "arrear" || dto.Fee > 0m;
            HasAmountDue = dto.AmountMoney > 0m;
            HasFeeDue = dto.Fee > 0m;

            // Set before the photo downloads begin, so the text appears while images are still
            // loading.
            HasData = true;

            // A null base URL becomes an empty string before it reaches the loader.
            var apiBaseUrl = _options.ApiBaseUrl ?? "";
            HasInImage = !string.IsNullOrWhiteSpace(dto.InImg);
            HasOutImage = !string.IsNullOrWhiteSpace(dto.OutImg);
            if (HasInImage)
            {
                // LoadInto starts the download and returns at once, so LoadAsync finishes and
                // IsBusy clears before the photo arrives; the callback later sets InBitmap, which
                // notifies the view.
                RemoteImageLoader.LoadInto(
                    dto.InImg,
                    apiBaseUrl,
                    bmp => InBitmap = bmp);
            }
            if (HasOutImage)
            {
                RemoteImageLoader.LoadInto(
                    dto.OutImg,
                    apiBaseUrl,
                    bmp => OutBitmap = bmp);
            }
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// The attribute generates CloseCommand for the view to bind.
    /// </summary>
    [RelayCommand]
    private void Close() => CloseRequested?.Invoke(this, EventArgs.Empty);

    /// <summary>
    /// Each field below becomes a public property of the same name without the underscore, raising
    /// change notification when set.
    /// </summary>
    [ObservableProperty]
    private string _windowTitle = "";

    [ObservableProperty]
    private string _closeButtonText = "";

    [ObservableProperty]
    private string _statusText = "";

    [ObservableProperty]
    private bool _isBusy;

    [ObservableProperty]
    private bool _hasData;

    [ObservableProperty]
    private bool _hasOutSection;

    /// <summary>
    /// Label and section strings are written only by RefreshLabels.
    /// </summary>
    [ObservableProperty]
    private string _labelPlate = "";

    [ObservableProperty]
    private string _labelCarType = "";

    [ObservableProperty]
    private string _labelInTime = "";

    [ObservableProperty]
    private string _labelOutTime = "";

    [ObservableProperty]
    private string _labelInWay = "";

    [ObservableProperty]
    private string _labelOutWay = "";

    [ObservableProperty]
    private string _labelInOperator = "";

    [ObservableProperty]
    private string _labelOutOperator = "";

    [ObservableProperty]
    private string _labelInType = "";

    [ObservableProperty]
    private string _labelOutType = "";

    [ObservableProperty]
    private string _labelAmount = "";

    [ObservableProperty]
    private string _labelPaid = "";

    [ObservableProperty]
    private string _labelDiscount = "";

    [ObservableProperty]
    private string _labelFee = "";

    [ObservableProperty]
    private string _labelParkingTime = "";

    [ObservableProperty]
    private string _labelRemark = "";

    [ObservableProperty]
    private string _labelInRemark = "";

    [ObservableProperty]
    private string _labelInImage = "";

    [ObservableProperty]
    private string _labelOutImage = "";

    [ObservableProperty]
    private string _sectionEvidence = "";

    [ObservableProperty]
    private string _sectionIdentity = "";

    [ObservableProperty]
    private string _sectionIO = "";

    [ObservableProperty]
    private string _sectionFee = "";

    [ObservableProperty]
    private string _sectionRemark = "";

    [ObservableProperty]
    private string _previewHint = "";

    /// <summary>
    /// Value strings stay empty until a load succeeds.
    /// </summary>
    [ObservableProperty]
    private string _valuePlate = "";

    [ObservableProperty]
    private string _valueCarType = "";

    [ObservableProperty]
    private string _valueInTime = "";

    [ObservableProperty]
    private string _valueOutTime = "";

    [ObservableProperty]
    private string _valueInWay = "";

    [ObservableProperty]
    private string _valueOutWay = "";

    [ObservableProperty]
    private string _valueInOperator = "";

    [ObservableProperty]
    private string _valueOutOperator = "";

    [ObservableProperty]
    private string _valueInType = "";

    [ObservableProperty]
    private string _valueOutType = "";

    [ObservableProperty]
    private string _valueAmount = "";

    [ObservableProperty]
    private string _valuePaid = "";

    [ObservableProperty]
    private string _valueDiscount = "";

    [ObservableProperty]
    private string _valueFee = "";

    [ObservableProperty]
    private string _valueParkingTime = "";

    [ObservableProperty]
    private string _valueRemark = "";

    [ObservableProperty]
    private string _valueInRemark = "";

    /// <summary>
    /// Bitmaps stay null until a loader callback assigns them, and LoadAsync never resets them.
    /// </summary>
    [ObservableProperty]
    private Bitmap? _inBitmap;

    [ObservableProperty]
    private Bitmap? _outBitmap;

    /// <summary>
    /// True whenever the DTO carries a photo path, even while the bitmap is still null.
    /// </summary>
    [ObservableProperty]
    private bool _hasInImage;

    [ObservableProperty]
    private bool _hasOutImage;

    [ObservableProperty]
    private bool _showFee;

    /// <summary>
    /// Both due flags are true only for amounts above zero, so zero or negative values leave them
    /// false.
    /// </summary>
    [ObservableProperty]
    private bool _hasAmountDue;

    [ObservableProperty]
    private bool _hasFeeDue;
}
