/*
 * Holds the text and flags that the fee desk's main window binds to, including titles, navigation
 * and button captions, badges, tab headers, the operator line and the lot figures. The class is
 * partial so that the CommunityToolkit.Mvvm generator can add a public property for each
 * [ObservableProperty] field, which raises change notification whenever its value is set.
 */
using CarParking.Comm;

using CarParking.FeeClient.Services;

using CarParking.FeeClient.Services.Api.Models;

using CarParking.FeeClient.Services.Hubs;

using CarParking.FeeClient.Services.Io;

using CarParking.FeeClient.Services.MqttNet;

using CarParking.FeeClient.Services.Ocr;

using CommunityToolkit.Mvvm.ComponentModel;

using CommunityToolkit.Mvvm.Input;

using Avalonia.Controls;

using CarParking.FeeClient.Services.Login;

namespace CarParking.FeeClient.ViewModels;

public partial class MainViewModel : ViewModelBase

{

    /// <summary>
    /// The generated property drops the underscore and capitalises the name, so _windowTitle
    /// becomes WindowTitle. These string fields have no initializer, so each one stays null until
    /// something assigns it.
    /// </summary>
    [ObservableProperty] private string _windowTitle;

    [ObservableProperty] private string _brandTitle;



    [ObservableProperty] private string _navLaneManage;

    [ObservableProperty] private string _navLaneConfig;

    [ObservableProperty] private string _navRecords;

    [ObservableProperty] private string _navCars;

    [ObservableProperty] private string _navWorkInfo;

    [ObservableProperty] private string _navSettings;

    [ObservableProperty] private string _navRefresh;

    [ObservableProperty] private string _navLock;

    [ObservableProperty] private string _navLogout;



    [ObservableProperty] private string _operatorText;



    [ObservableProperty] private string _labelPlate;

    [ObservableProperty] private string _labelCarType;

    [ObservableProperty] private string _labelRemark;

    [ObservableProperty] private string _btnOpenGate;

    [ObservableProperty] private string _btnCloseGate;

    [ObservableProperty] private string _btnRecognize;

    [ObservableProperty] private string _btnAddCar;

    [ObservableProperty] private string _btnModifyPlate;

    [ObservableProperty] private string _btnClearCar;

    [ObservableProperty] private string _btnMore;



    [ObservableProperty] private string _badgeForbid;

    [ObservableProperty] private string _badgeLongOpen;



    /// <summary>
    /// The lot figures are kept as strings rather than numbers, so any formatting has to happen
    /// before they are assigned.
    /// </summary>
    [ObservableProperty] private string _parkInfo;

    [ObservableProperty] private string _parkTotalLots;

    [ObservableProperty] private string _parkRemainLots;

    [ObservableProperty] private string _parkUsedLots;

    [ObservableProperty] private string _parkCurrentPay;

    [ObservableProperty] private string _todayIncomeText;

    /// <summary>
    /// This is the only field with a default value, so the income figures show until the flag is
    /// set to false.
    /// </summary>
    [ObservableProperty] private bool _showParkIncome = true;



    [ObservableProperty] private string _tabDetail;

    [ObservableProperty] private string _tabVehicle;

    [ObservableProperty] private string _tabOcr;

    [ObservableProperty] private string _tabEvents;

}
