/*
 * Holds the exit-lane fee screen's display text as observable properties for the view to bind to.
 * The CommunityToolkit generator turns each underscored field into a public property, so
 * _labelWayName becomes LabelWayName. Setting that property raises change notification, and the
 * bound text updates. Every field starts as null, so its text stays empty until it is assigned.
 */
using Avalonia;
using CarParking.Comm;
using Avalonia.Controls;
using CarParking.DAL.DAL;
using CarParking.DAL.Models;
using CarParking.FeeClient.Views;
using CarParking.Service.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace CarParking.FeeClient.ViewModels;

public partial class MainViewModel : ViewModelBase{
    // 通道文案
    [ObservableProperty] private string _labelWayName;
    [ObservableProperty] private string _labelDirection;
    // 车辆
    [ObservableProperty] private string _labelInTime;
    [ObservableProperty] private string _labelEntryWay;
    [ObservableProperty] private string _labelEntryImage;
    [ObservableProperty] private string _labelCaptureImage;
    // 计时
    [ObservableProperty] private string _labelDuration;
    // 费用
    [ObservableProperty] private string _labelAmountDue;
    /// <summary>
    /// The paid, discount and outstanding amounts are kept as strings, so any number must be
    /// formatted before it is assigned.
    /// </summary>
    [ObservableProperty] private string _labelPaid;
    [ObservableProperty] private string _labelDiscount;
    [ObservableProperty] private string _labelWaitPay;
    // 摄像头
    [ObservableProperty] private string _labelCamera;
    // 详情
    [ObservableProperty] private string _labelDetailRemark;
    // 按钮
    [ObservableProperty] private string _btnOpenPass;
    /// <summary>
    /// Only button captions live here, so changing them alters the displayed text, not what the
    /// buttons do.
    /// </summary>
    [ObservableProperty] private string _btnFreePass;
    [ObservableProperty] private string _btnRecalc;
    // OCR/事件
    [ObservableProperty] private string _ocrEmptyText;
    [ObservableProperty] private string _eventsEmptyText;
    [ObservableProperty] private string _labelRecentOcr;
    [ObservableProperty] private string _btnViewAll;
    [ObservableProperty] private string _labelEvidence;
    [ObservableProperty] private string _btnClearEvidence;
    [ObservableProperty] private string _labelNoImage;
    // 车辆状态
    [ObservableProperty] private string _labelStatusForbid;
    [ObservableProperty] private string _labelStatusLock;
    [ObservableProperty] private string _labelStatusPay;
    [ObservableProperty] private string _labelStatusConfirm;
    [ObservableProperty] private string _labelMoreInfo;
    // 补录车牌页
    [ObservableProperty] private string _tabAddCar;
    [ObservableProperty] private string _addCarHint;
    [ObservableProperty] private string _btnOpenAddCar;
    // 记录页
    [ObservableProperty] private string _tabLog;
    [ObservableProperty] private string _logHint;
    [ObservableProperty] private string _btnOpenRecords;
}
