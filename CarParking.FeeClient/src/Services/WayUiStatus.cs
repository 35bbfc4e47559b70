/*
 * Classifies car status codes for the lane screen: 12 counts as awaiting payment, a fixed set of
 * other codes counts as awaiting confirmation, and any other code is neither.
 */
namespace CarParking.FeeClient.Services;

/// <summary>车道界面状态判定。</summary>
public static class WayUiStatus
{
    public static bool IsAwaitPay(int carStatus) => carStatus == 12;

    public static bool IsAwaitConfirm(int carStatus) =>
        carStatus is 11 or 13 or 14 or 17 or 18 or 19 or 20 or 24 or 26;
}
