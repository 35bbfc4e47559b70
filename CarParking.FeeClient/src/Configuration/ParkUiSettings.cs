/*
 * Holds the two park switches the server sends with the handshake and the space figures: whether
 * today's income is shown (ShowTodayIncome) and whether opening a gate by hand needs a reason
 * (IsNeedReason). Both arrive as 0/1 numbers and are kept as such, because callers hand them back
 * to Apply; ShowIncome and RequireOpenReason read them as flags. One instance is shared by the main
 * window, the open-gate dialog and the shift summary.
 */
namespace CarParking.FeeClient.Configuration;

/// <summary>服务器下发的界面开关。</summary>
public sealed class ParkUiSettings
{
    public int ShowTodayIncome { get; private set; }
    public int IsNeedReason { get; private set; }

    /// <summary>是否显示今日收入。</summary>
    public bool ShowIncome => ShowTodayIncome == 1;

    /// <summary>手动开闸是否必须填写原因。</summary>
    public bool RequireOpenReason => IsNeedReason == 1;

    public void Apply(int showTodayIncome, int isNeedReason)
    {
        ShowTodayIncome = showTodayIncome;
        IsNeedReason = isNeedReason;
    }
}
