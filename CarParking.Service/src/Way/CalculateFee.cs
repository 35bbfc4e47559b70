/*
 * Holds the amounts for a vehicle's exit charge and logs per-visit fees. The constructor stores
 * the exit lane and copies the park's abnormal setting into NoInRecordAmount. All other amounts
 * start at zero. LogFee writes to the console first and then appends to a daily file through
 * LogToFeeFile. Both methods swallow every exception.
 */
using System;
using AutoMapper;
using CarParking.DAL;
using CarParking.DAL.Entity;
using CarParking.DAL.Model;
using CarParking.Service.Manager;

namespace CarParking.Service.Way;

/// <summary>
/// 计算费用
/// </summary>
public partial class CalculateFee
{
    /// <summary>
    /// 记录按次收费日志
    /// </summary>
    private static void LogFee(string message)
    {
        // Any console or file error is discarded here, so a logging failure never interrupts the
        // fee calculation that called it.
        try
        {
            Console.WriteLine($"[按次收费] {DateTime.Now:yyyy-MM-dd HH:mm:ss} - {message}");
            LogToFeeFile(message);
        }
        catch
        {
            // 静默失败，不影响主流程
        }
    }

    /// <summary>
    /// 写入按次收费日志文件
    /// </summary>
    private static void LogToFeeFile(string message)
    {
        try
        {
            // The logs folder sits under the application base directory and is created on first
            // use.
            string logDir = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs");
            if (!System.IO.Directory.Exists(logDir))
            {
                System.IO.Directory.CreateDirectory(logDir);
            }

            // The local date in yyyyMMdd form gives one file per day, and each call appends to it.
            string logFileName = System.IO.Path.Combine(logDir, $"fee_{DateTime.Now:yyyyMMdd}.log");
            // The +08:00 offset is literal text and is never taken from the machine's time zone.
            string logEntry = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff +08:00} [INF]  {message} : 按次收费{Environment.NewLine}";
            System.IO.File.AppendAllText(logFileName, logEntry);
        }
        catch
        {
            // 静默失败
        }
    }

    /// <summary>
    /// 停车费
    /// </summary>
    public decimal AmountParking { get; set; }
    /// <summary>
    /// 应收金额
    /// </summary>
    public decimal AmountDiscount { get; set; }
    /// <summary>
    /// 交费金额
    /// </summary>
    public decimal AmountPay { get; set; }
    /// <summary>
    /// 实收金额
    /// </summary>
    public decimal AmountPaid { get; set; }
    /// <summary>
    /// 待收金额
    /// </summary>
    public decimal AmountWaitPay { get; set; }
    /// <summary>
    /// 欠费
    /// </summary>
    public decimal AmountArrears { get; set; }
    /// <summary>
    /// 刷卡支付方式
    /// </summary>
    private decimal cardPayAmount { get; set; }
    /// <summary>
    /// 出口通道
    /// </summary>
    public int OutWayId { get; set; }

    public decimal NoInRecordAmount { get; set; }

    public CalculateFee(int outWayId)
    {
        // Settings are read once, at construction, so later setting changes leave an existing
        // instance unchanged.
        var parkSettingModel = new ParkSettingManager().GetData();
        NoInRecordAmount = parkSettingModel.AbnormalSetting;
        OutWayId = outWayId;
    }
}
