/*
 * Holds the observable state of the payment desk's main screen as fields that
 * CommunityToolkit.Mvvm turns into bindable properties, each starting with placeholder text until
 * login or vehicle selection fills it. Three change hooks add behaviour. A new detail tab index
 * calls UpdateWayOptions. A new way selection calls it only when unlocked. A capture image flag
 * that turns true asks TemporaryOrderVm to refresh its plate visuals.
 */
using Avalonia;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using CarParking.Comm;
using CarParking.Comm.Models;
using CarParking.FeeClient.Models;
using CarParking.Service;
using CarParking.Service.HikVision.Sdk;
using CarParking.Service.HikVision.Service;
using Microsoft.Extensions.DependencyInjection;
using System.Net.Http;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace CarParking.FeeClient.ViewModels
{
    /// <summary>
    /// 主窗口 ViewModel
    /// 管理登录、车位列表、详情面板操作
    /// </summary>
    public partial class MainViewModel : ViewModelBase
    {
        #region 登录相关

        [ObservableProperty]
        private string _tabReg = "登";

        [ObservableProperty]
        private string _regHint = "请先登录";

        [ObservableProperty]
        private string _btnOpenCars = "查看车位";

        #endregion

        #region 标签配置（从 appsettings 加载）

        [ObservableProperty]
        private WayInfo? _selectedWay;

        #endregion

        #region 详情 Tab 状态

        /// <summary>
        /// The generated setter calls OnDetailTabIndexChanged only when the value actually differs,
        /// so clicking the already active tab triggers nothing.
        /// </summary>
        [ObservableProperty]
        private int _detailTabIndex = 0; // 0=auto,1=manual,2=discount,3=release

        /// <summary>DetailTabIndex 变化时触发车位选项互斥</summary>
        partial void OnDetailTabIndexChanged(int value)
        {
             // Unlike the way-selection hook, this runs even while IsLocked is true.
             UpdateWayOptions();
        }

        /// <summary>SelectedWay 变化时触发车位选项互斥</summary>
        partial void OnSelectedWayChanged(WayInfo? value)
        {
            // A cleared selection (null) or a locked screen leaves the current way options
            // untouched.
            if (value != null && !IsLocked)
            {
                UpdateWayOptions();
            }
        }

        #endregion

        #region 车位选项（标签）

        [ObservableProperty]
        private string _statusText = "欢迎使用示例停车系统";

        [ObservableProperty]
        private string _userName = "-";

        [ObservableProperty]
        private string _token = string.Empty;

        [ObservableProperty]
        private bool _isBusy;

        [ObservableProperty]
        private string _currentCarNo = "请选择或输入车牌号";

        [ObservableProperty]
        private string _currentCarType = "未知";

        [ObservableProperty]
        private string _currentAmount = "0.00";

        [ObservableProperty]
        private string _currentAmountTotal = "0.00";

        [ObservableProperty]
        private string _currentPaid = "0.00";

        [ObservableProperty]
        private string _currentDiscount = ""; // 空串表示无有效优惠

        [ObservableProperty]
        private bool _currentHasAmount;

        [ObservableProperty]
        private string _currentRemark = "—";

        [ObservableProperty]
        private string _currentWayName = "";

        [ObservableProperty]
        private string _currentWayType = "";

        [ObservableProperty]
        private string _currentInTime = "";

        [ObservableProperty]
        private string _currentEntryWay = "";

        [ObservableProperty]
        private string _currentParkingDuration = "";

        [ObservableProperty]
        private string _currentCameraInfo = "未选择";

        [ObservableProperty]
        private bool _currentIsExit = false;

        [ObservableProperty]
        private bool _hasEntryImage;

        [ObservableProperty]
        private bool _hasCaptureImage;

        /// <summary>图片加载成功后，可视化相关临时订单 ViewModel，用于切换为“临时订单”Tab。</summary>
        partial void OnHasCaptureImageChanged(bool value)
        {
            // Only the false-to-true transition matters; clearing the flag does not reset any
            // visuals.
            if (!value) return;
            // The null-conditional call makes this a no-op while TemporaryOrderVm is null.
            TemporaryOrderVm?.EnsureCurrentPlateVisuals();
        }

        /// <summary>
        /// HasEntryImage and HasCaptureImage are separate properties, not derived from these
        /// bitmaps, so code that sets a bitmap must set the matching flag too.
        /// </summary>
        [ObservableProperty]
        private Bitmap? _currentEntryBitmap;

        [ObservableProperty]
        private Bitmap? _currentCaptureBitmap;

        #endregion

        #region 车位统计

        /// <summary>
        /// The combined line and the three separate count texts below are independent properties,
        /// each showing a dash until counts are assigned.
        /// </summary>
        [ObservableProperty]
        private string _spaceText = "空闲：— ，已用：— ，总：— ";

        [ObservableProperty]
        private string _totalLotsText = "总：—";

        [ObservableProperty]
        private string _usedLotsText = "已用：—";

        [ObservableProperty]
        private string _remainLotsText = "空闲：—";

        /// <summary>
        /// While true, OnSelectedWayChanged skips UpdateWayOptions.
        /// </summary>
        [ObservableProperty]
        private bool _isLocked;

        [ObservableProperty]
        private bool _hasSelectedWay;

        #endregion

        #region 详情面板 - 停车缴费

        [ObservableProperty]
        private string _detailHint = "请先点击「查看车位」，并在左侧列表或「查找车辆」中选择/查询车辆后再缴费。";

        #endregion
    }
}
