/*
 * Chooses SQLite or MySQL for the context from configuration and the host environment, then brings
 * the database schema and starter rows up to date once per process. EnsureInitialized allows a
 * single run of InitializeSchemaAndSeed. That run either builds a fresh database with seed data or
 * walks an existing one through a fixed sequence of repairs: a hard-coded column list,
 * reflection-driven column additions per entity, creation of two tables that may be missing, MySQL
 * default fixes for columns outside the model, and a four-lane seed. Each repair step swallows or
 * logs its own errors, so one failed statement never stops the rest or application start.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.IO;
using System.Linq;
using System.Reflection;
using CarParking.DAL.Entity;
using CarParking.Comm;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage;
using CarParking.DAL.Base;
using CarParking.Comm.Extension;

namespace CarParking.DAL;

public partial class ParkContext : DbContext, IUnitOfWork
{
    /// <summary>
    /// 确保数据库结构与基础数据只初始化一次（双重检查加锁）。
    /// </summary>
    public static void EnsureInitialized()
    {
        // Fast path that skips the lock once an earlier call has finished; ifDbConfig is the
        // shared static flag that is checked again inside the lock.
        if (ifDbConfig) return;

        lock (DbInitLock)
        {
            // Checked again under the lock so threads that queued behind the first initialiser
            // return instead of running the schema work a second time.
            if (ifDbConfig) return;

            // A short-lived context of its own, disposed when the block ends, does the work; its
            // provider and connection come from OnConfiguring.
            using var context = new ParkContext();
            context.InitializeSchemaAndSeed();
            // Set only after initialisation returns without throwing, so an exception leaves the
            // flag false and a later call tries again.
            ifDbConfig = true;
        }
    }

    /// <summary>
    /// No options are passed in, so the provider and connection string are always chosen in
    /// OnConfiguring.
    /// </summary>
    public ParkContext()
    {
    }

    private void InitializeSchemaAndSeed()
    {
        // An unreachable database is treated as absent: EnsureCreated builds it from the model and
        // LoadSeedData fills it.
        if (!Database.CanConnect())
        {
            Database.EnsureCreated();
            LoadSeedData();
        }
        else
        {
            // A reachable database gets incremental repairs instead, because EnsureCreated leaves
            // a database that already has tables untouched and would not add new tables or
            // columns.
            EnsureTablesAndColumnsExist();
        }
    }

    /// <summary>
    /// 启动时检查表和列是否存在，缺失则创建
    /// </summary>
    private void EnsureTablesAndColumnsExist()
    {
        try
        {
            List<string> existingTables;
            // The table list comes from the provider's catalog: sqlite_master without SQLite's
            // internal sqlite_ tables, or INFORMATION_SCHEMA limited to the current MySQL schema.
            if (IsSqliteProvider())
            {
                existingTables = Database.SqlQueryRaw<string>(
                    "SELECT name FROM sqlite_master WHERE type='table' AND name NOT LIKE 'sqlite_%'")
                    .ToList();
            }
            else
            {
                existingTables = Database.SqlQueryRaw<string>(
                        "SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = DATABASE()")
                    .ToList();
            }

            // 如果没有表，创建所有表
            if (!existingTables.Any())
            {
                // A database that connects but holds no tables is handled like a fresh install,
                // with full schema and seed data and none of the repair steps.
                Database.EnsureCreated();
                LoadSeedData();
                return;
            }

            // 检查关键列是否存在（兼容已创建的旧库）
            EnsureColumnsExist();

            // 按实体属性做一次通用补列
            EnsureEntityMappedColumns(typeof(Entity.ParkWay), "ParkWay");
            // Table names are passed as strings and looked up by that name, so each must match the
            // table's name in the database; on SQLite the match is exact.
            EnsureEntityMappedColumns(typeof(Entity.ParkDevice), "ParkDevice");
            EnsureEntityMappedColumns(typeof(Entity.Discount), "Discount");
            EnsureEntityMappedColumns(typeof(Entity.DiscountRecord), "DiscountRecord");
            EnsureEntityMappedColumns(typeof(Entity.DiscountTicket), "DiscountTicket");
            EnsureEntityMappedColumns(typeof(Entity.ParkSetting), "ParkSetting");
            // If ParkRemainLed does not exist yet, this pass skips it, and EnsureRemainLedTable
            // later creates it with every column already present.
            EnsureEntityMappedColumns(typeof(Entity.ParkRemainLed), "ParkRemainLed");
            EnsureEntityMappedColumns(typeof(Entity.SystemLog), "SystemLog");

            // ParkingDiscount 表整表可能缺失
            EnsureParkingDiscountTable();
            // Runs after EnsureParkingDiscountTable because EnsureEntityMappedColumns returns at
            // once for a table that does not exist yet.
            EnsureEntityMappedColumns(typeof(Entity.ParkingDiscount), "ParkingDiscount");

            // 兼容旧库：探测 NOT NULL 且缺默认值的列并补 DEFAULT
            FixLegacyUnmappedColumnDefaults();

            // 24 小时收费累计表
            EnsureParkingHour24Table();

            // 剩余车位
            EnsureRemainLedTable(existingTables);

            // 基础行：车道最小种子（幂等，已有数据跳过）
            EnsureEssentialSeedData();
        }
        catch
        {
            // 检测失败时尝试创建
            try
            {
                // Reached when a step throws past its own handler, such as the catalog query.
                // EnsureCreated only builds a schema if the database has no tables, LoadSeedData
                // runs either way, and any error here is dropped so startup continues.
                Database.EnsureCreated();
                LoadSeedData();
            }
            catch
            {
                // 忽略初始化错误
            }
        }
    }

    private void EnsureParkingDiscountTable()
    {
        try
        {
            if (IsSqliteProvider())
            {
                // IF NOT EXISTS makes this a no-op when the table is present. Both dialects define
                // the same columns, and every column is NOT NULL with a default, so inserts that
                // omit a column still succeed.
                Database.ExecuteSqlRaw(@"CREATE TABLE IF NOT EXISTS ""ParkingDiscount"" (
  ""aysn_id"" INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
  ""order_id"" TEXT NOT NULL DEFAULT '',
  ""car_no"" TEXT NOT NULL DEFAULT '',
  ""discount_id"" INTEGER NOT NULL DEFAULT 0,
  ""discount_type"" INTEGER NOT NULL DEFAULT 1,
  ""spend_value"" DECIMAL(19,4) NOT NULL DEFAULT 0,
  ""convert_money"" DECIMAL(19,4) NOT NULL DEFAULT 0,
  ""record_status"" INTEGER NOT NULL DEFAULT 0,
  ""update_dt"" INTEGER NOT NULL DEFAULT 0,
  ""update_user"" TEXT NOT NULL DEFAULT ''
);");
                // Returning here keeps the MySQL statement, with its AUTO_INCREMENT and ENGINE
                // clauses, from running on SQLite.
                return;
            }

            Database.ExecuteSqlRaw(@"CREATE TABLE IF NOT EXISTS ParkingDiscount (
  aysn_id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  order_id VARCHAR(64) NOT NULL DEFAULT '',
  car_no VARCHAR(32) NOT NULL DEFAULT '',
  discount_id BIGINT NOT NULL DEFAULT 0,
  discount_type INT NOT NULL DEFAULT 1,
  spend_value DECIMAL(19,4) NOT NULL DEFAULT 0,
  convert_money DECIMAL(19,4) NOT NULL DEFAULT 0,
  record_status INT NOT NULL DEFAULT 0,
  update_dt BIGINT NOT NULL DEFAULT 0,
  update_user VARCHAR(64) NOT NULL DEFAULT ''
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;");
        }
        catch
        {
            // ignore
        }
    }

    private void EnsureParkingHour24Table()
    {
        try
        {
            if (IsSqliteProvider())
            {
                Database.ExecuteSqlRaw(@"CREATE TABLE IF NOT EXISTS ""ParkingHour24"" (
  ""aysn_id"" INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
  ""total_paid_money"" TEXT NOT NULL DEFAULT '0',
  ""car_no"" TEXT NOT NULL DEFAULT '',
  ""end_date"" TEXT NOT NULL DEFAULT ''
);");
                return;
            }

            Database.ExecuteSqlRaw(@"CREATE TABLE IF NOT EXISTS ParkingHour24 (
  aysn_id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  total_paid_money DECIMAL(65,30) NOT NULL DEFAULT 0,
  car_no LONGTEXT NOT NULL,
  end_date DATETIME(6) NOT NULL
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;");
        }
        catch
        {
            // ignore
        }
    }

    /// <summary>
    /// Creates the vacancy display table with its full column set when missing; defaults for
    /// screen_type, ip_address, tcp_port and font_size match those that EnsureColumnsExist uses for
    /// older tables.
    /// </summary>
    private void EnsureRemainLedTable(List<string> tables)
    {
        // 剩余车位固定屏
        try
        {
            if (IsSqliteProvider())
            {
                Database.ExecuteSqlRaw(@"CREATE TABLE IF NOT EXISTS ""ParkRemainLed"" (
  ""aysn_id"" INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
  ""name"" TEXT NOT NULL DEFAULT '',
  ""enabled"" INTEGER NOT NULL DEFAULT 1,
  ""mac_address"" TEXT NOT NULL DEFAULT '',
  ""device_id"" INTEGER NOT NULL DEFAULT 0,
  ""screen_type"" INTEGER NOT NULL DEFAULT 0,
  ""ip_address"" TEXT NOT NULL DEFAULT '',
  ""tcp_port"" INTEGER NOT NULL DEFAULT 30000,
  ""api_base_url"" TEXT NOT NULL DEFAULT '',
  ""api_key"" TEXT NOT NULL DEFAULT '',
  ""text_template"" TEXT NOT NULL DEFAULT '剩余车位:{{0}}',
  ""font_color"" TEXT NOT NULL DEFAULT 'green',
  ""font_size"" INTEGER NOT NULL DEFAULT 0,
  ""wid"" INTEGER NOT NULL DEFAULT 1,
  ""temporary"" INTEGER NOT NULL DEFAULT 1,
  ""entry_effect"" INTEGER NOT NULL DEFAULT 1,
  ""speed"" INTEGER NOT NULL DEFAULT 5,
  ""stay_time"" INTEGER NOT NULL DEFAULT 0,
  ""align_h"" INTEGER NOT NULL DEFAULT 2,
  ""align_v"" INTEGER NOT NULL DEFAULT 2,
  ""update_date"" INTEGER NOT NULL DEFAULT 0,
  ""update_user"" TEXT NOT NULL DEFAULT '',
  ""remark"" TEXT NOT NULL DEFAULT ''
);");
                // Same split as in EnsureParkingDiscountTable: only one dialect's statement runs.
                return;
            }

            Database.ExecuteSqlRaw(@"CREATE TABLE IF NOT EXISTS ParkRemainLed (
  aysn_id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  name VARCHAR(100) NOT NULL DEFAULT '',
  enabled INT NOT NULL DEFAULT 1,
  mac_address VARCHAR(32) NOT NULL DEFAULT '',
  device_id BIGINT NOT NULL DEFAULT 0,
  screen_type INT NOT NULL DEFAULT 0,
  ip_address VARCHAR(64) NOT NULL DEFAULT '',
  tcp_port INT NOT NULL DEFAULT 30000,
  api_base_url VARCHAR(256) NOT NULL DEFAULT '',
  api_key VARCHAR(128) NOT NULL DEFAULT '',
  text_template VARCHAR(256) NOT NULL DEFAULT '剩余车位:{{0}}',
  font_color VARCHAR(32) NOT NULL DEFAULT 'green',
  font_size INT NOT NULL DEFAULT 0,
  wid INT NOT NULL DEFAULT 1,
  temporary INT NOT NULL DEFAULT 1,
  entry_effect INT NOT NULL DEFAULT 1,
  speed INT NOT NULL DEFAULT 5,
  stay_time INT NOT NULL DEFAULT 0,
  align_h INT NOT NULL DEFAULT 2,
  align_v INT NOT NULL DEFAULT 2,
  update_date BIGINT NOT NULL DEFAULT 0,
  update_user VARCHAR(64) NOT NULL DEFAULT '',
  remark VARCHAR(256) NOT NULL DEFAULT ''
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;");
        }
        catch
        {
            // ignore
        }
    }

    /// <summary>
    /// 新库最低限度种子：写入四条默认车道。
    /// 幂等：车道已有数据则整体跳过。
    /// </summary>
    private void EnsureEssentialSeedData()
    {
        try
        {
            // Any existing lane, seeded or user-created, skips the whole seed, so running this at
            // every start never duplicates lanes.
            if (ParkWay.Any()) return;

            var user = "admin";
            // All four rows share a single timestamp taken from DateTime.Now.
            var now = DateTime.Now.ToUnixTimeStamp();
            // No1 and No3 have IsPaid 0 and WayType 0, while No2 and No4 have IsPaid 1 and WayType
            // 1; all four are in AreaId 0 with WayCarType 0.
            ParkWay.AddRange(new List<Entity.ParkWay>
            {
                new() { UpdateDate = now, UpdateUser = user, AreaId = 0, IsPaid = 0, WayType = 0, WayCarType = 0, WayName = "第一车道", WayNo = "No1" },
                new() { UpdateDate = now, UpdateUser = user, AreaId = 0, IsPaid = 1, WayType = 1, WayCarType = 0, WayName = "第二车道", WayNo = "No2" },
                new() { UpdateDate = now, UpdateUser = user, AreaId = 0, IsPaid = 0, WayType = 0, WayCarType = 0, WayName = "第三车道", WayNo = "No3" },
                new() { UpdateDate = now, UpdateUser = user, AreaId = 0, IsPaid = 1, WayType = 1, WayCarType = 0, WayName = "第四车道", WayNo = "No4" },
            });
            // AddRange only stages the rows, so Commit follows. A failure here is swallowed, which
            // leaves the lane table empty and lets the seed run again on the next start.
            Commit();
        }
        catch
        {
            // 忽略：列缺失或已有数据
        }
    }

    /// <summary>
    /// 新库种子数据：管理员、停车场设置、临时车卡类型（1 汽车、2 摩托车）及其收费规则、四条默认车道及其放行卡类。
    /// 幂等：每类数据已存在则跳过。
    /// </summary>
    private void LoadSeedData()
    {
        var user = "admin";
        var now = DateTime.Now.ToUnixTimeStamp();
        if (!Role.Any())
        {
            Role.Add(new Role { RoleName = "超级管理员", RoleRemark = "" });
        }
        if (!Users.Any())
        {
            Users.Add(new User { UserName = "admin", PassWord = Comm.Helper.Md5Helper.Encrypt("123456"), TrueName = "管理员", UserType = Enums.UserTypeEnum.Admin, RoleId = 1, Status = 1, CreateUser = user });
        }
        if (!ParkSetting.Any())
        {
            ParkSetting.Add(Repository.ParkSettingRepository.CreateDefaultParkSetting());
        }
        if (!FeeRule.Any())
        {
            FeeRule.Add(new FeeRule
            {
                FeeRuleName = "临时车收费",
                FeeRuleType = Enums.FeeRuleTypeEnum.Hour,
                FeeRuleData = "{\"freeMinute\":15,\"startHour\":1,\"startMoney\":5,\"overHour\":1,\"overMoney\":2,\"dayMoney\":30,\"mostMoney\":0}",
                UpdateUser = user
            });
        }
        if (!CardType.Any())
        {
            CardType.AddRange(
                new CardType { CardName = "临时车", Cardtype = Enums.CardTypeEnum.Temp, FeeRuleId = 1, FeeRuleHolidayId = 1, UpdateUser = user },
                new CardType { CardName = "摩托车临时车", Cardtype = Enums.CardTypeEnum.Temp, FeeRuleId = 1, FeeRuleHolidayId = 1, UpdateUser = user });
        }
        Commit();
        EnsureEssentialSeedData();
        if (!ParkWayCard.Any())
        {
            // 默认车道对两种临时车卡放行，无需客服确认
            foreach (var way in ParkWay.ToList())
            {
                foreach (var card in CardType.ToList())
                {
                    ParkWayCard.Add(new ParkWayCard { WayId = way.Id, CardId = card.Id, IsConfirm = 0, UpdateUser = user });
                }
            }
            Commit();
        }
    }

    /// <summary>
    /// 提交当前上下文中的全部更改；保存失败时不再跟踪被拒绝的实体，以免后续保存再次失败
    /// </summary>
    public void Commit()
    {
        try
        {
            SaveChanges();
        }
        catch
        {
            foreach (var entry in ChangeTracker.Entries().Where(e => e.State != EntityState.Unchanged).ToList())
                entry.State = EntityState.Detached;
            throw;
        }
    }

    /// <summary>
    /// 检查并添加缺失的列
    /// </summary>
    private void EnsureColumnsExist()
    {
        try
        {
            // 系统设置扩展字段（单条失败不影响其他字段）
            var columnsToAdd = new[]
            {
                ("ParkSetting", "currency_display_type", "ALTER TABLE ParkSetting ADD COLUMN currency_display_type INT NOT NULL DEFAULT 0"),
                ("ParkSetting", "month_warn_day",        "ALTER TABLE ParkSetting ADD COLUMN month_warn_day INT NOT NULL DEFAULT 30"),
                ("ParkSetting", "country_code",          "ALTER TABLE ParkSetting ADD COLUMN country_code VARCHAR(8) NOT NULL DEFAULT ''"),
                // 剩余车位
                ("ParkRemainLed", "screen_type", "ALTER TABLE ParkRemainLed ADD COLUMN screen_type INT NOT NULL DEFAULT 0"),
                ("ParkRemainLed", "ip_address", "ALTER TABLE ParkRemainLed ADD COLUMN ip_address VARCHAR(64) NOT NULL DEFAULT ''"),
                ("ParkRemainLed", "tcp_port", "ALTER TABLE ParkRemainLed ADD COLUMN tcp_port INT NOT NULL DEFAULT 30000"),
                ("ParkRemainLed", "font_size", "ALTER TABLE ParkRemainLed ADD COLUMN font_size INT NOT NULL DEFAULT 0"),
                // 车道扩展
                ("ParkWay", "ocr_time", "ALTER TABLE ParkWay ADD COLUMN ocr_time BIGINT NOT NULL DEFAULT 0"),
                ("ParkWay", "is_lock", "ALTER TABLE ParkWay ADD COLUMN is_lock TINYINT(1) NOT NULL DEFAULT 0"),
                ("ParkWay", "fromto_area_flag", "ALTER TABLE ParkWay ADD COLUMN fromto_area_flag INT NOT NULL DEFAULT 0"),
                ("ParkWay", "arrears_money", "ALTER TABLE ParkWay ADD COLUMN arrears_money DECIMAL(19,4) NOT NULL DEFAULT 0"),
                ("ParkWay", "watcher", "ALTER TABLE ParkWay ADD COLUMN watcher VARCHAR(64) NOT NULL DEFAULT ''"),
                ("ParkWay", "camera_io", "ALTER TABLE ParkWay ADD COLUMN camera_io INT NOT NULL DEFAULT 0")
            };
            // Each entry holds table, column and the full ALTER statement, and the ALTER runs only
            // when ColumnExists reports the column missing.
            foreach (var col in columnsToAdd)
            {
                // If the check or the ALTER throws, the ALTER is tried once more and a second
                // failure is ignored, so one column never blocks the remaining entries.
                try
                {
                    if (ColumnExists(col.Item1, col.Item2)) continue;
                    Database.ExecuteSqlRaw(col.Item3);
                }
                catch
                {
                    // 单列失败不影响后续字段补齐
                    try { Database.ExecuteSqlRaw(col.Item3); } catch { }
                }
            }
        }
        catch
        {
            // 忽略其他错误
        }
    }

    private bool ColumnExists(string table, string column)
    {
        try
        {
            var sql = IsSqliteProvider()
                ? "SELECT COUNT(*) AS Value FROM pragma_table_info({0}) WHERE name = {1}"
                : "SELECT COUNT(*) AS Value FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_SCHEMA = DATABASE() AND LOWER(TABLE_NAME) = LOWER({0}) AND LOWER(COLUMN_NAME) = LOWER({1})";
            // The count is aliased Value, the column name EF Core reads for scalar raw queries.
            // AsEnumerable keeps FirstOrDefault on the client so the SQL runs as written, and an
            // empty result gives 0 and therefore false.
            return Database.SqlQueryRaw<int>(sql, table, column).AsEnumerable().FirstOrDefault() > 0;
        }
        catch
        {
            // Any error counts as missing, which leads callers to attempt the ALTER; an error from
            // that attempt is caught by the caller.
            return false;
        }
    }

    private bool TableExists(string table)
    {
        try
        {
            var sql = IsSqliteProvider()
                ? "SELECT COUNT(*) AS Value FROM sqlite_master WHERE type='table' AND name = {0}"
                : "SELECT COUNT(*) AS Value FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = DATABASE() AND LOWER(TABLE_NAME) = LOWER({0})";
            // Same pattern as ColumnExists; a false result on error makes
            // EnsureEntityMappedColumns skip the whole table instead of altering it.
            return Database.SqlQueryRaw<int>(sql, table).AsEnumerable().FirstOrDefault() > 0;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// 根据实体属性补缺失列（兼容已建表的旧库）。
    /// 用 ColumnExists 先判断，已存在的列跳过。
    /// </summary>
    private void EnsureEntityMappedColumns(System.Type entityType, string tableName)
    {
        try
        {
            // Missing tables are never built column by column here; they come from EnsureCreated
            // or the dedicated CREATE TABLE methods.
            if (!TableExists(tableName)) return;

            foreach (var prop in entityType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (prop.GetCustomAttributes(typeof(NotMappedAttribute), true).Any()) continue;
                // NotMapped properties are ignored, and key properties are never added by this
                // pass.
                if (prop.GetCustomAttributes(typeof(KeyAttribute), true).Any()) continue;

                var col = prop.GetCustomAttributes(typeof(ColumnAttribute), true).OfType<ColumnAttribute>().FirstOrDefault();
                // Only properties with an explicit, non-blank Column name are considered, so a
                // property mapped under its own name is never added here.
                if (col == null || string.IsNullOrWhiteSpace(col.Name)) continue;
                var colName = col.Name.Trim();

                // Present columns are skipped, which keeps repeated runs at every start from
                // altering anything twice.
                if (ColumnExists(tableName, colName)) continue;

                var sql = BuildAddColumnSql(tableName, colName, prop);
                try
                {
                    Database.ExecuteSqlRaw(sql);
                    System.Console.WriteLine($"[DB] 已补列 {tableName}.{colName}");
                }
                catch (System.Exception ex)
                {
                    // A failed ALTER is logged with the table and column and affects only that
                    // column; the loop continues.
                    System.Console.WriteLine($"[DB] 补列失败 {tableName}.{colName}: {ex.Message}");
                }
            }
        }
        catch (System.Exception ex)
        {
            System.Console.WriteLine($"[DB] EnsureEntityMappedColumns({tableName}) 失败: {ex.Message}");
        }
    }

    private string BuildAddColumnSql(string table, string column, System.Reflection.PropertyInfo prop)
    {
        // Nullable types are unwrapped, so int? is handled like int; nullability is otherwise
        // ignored, and every added column is NOT NULL.
        var t = System.Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
        string type;
        string def;
        if (t == typeof(string))
        {
            // For strings, StringLength(50) gives VARCHAR(50) on MySQL, no attribute or a
            // non-positive length gives VARCHAR(255), and 3000 gives TEXT; SQLite always gets
            // TEXT.
            var maxLen = prop.GetCustomAttributes(typeof(System.ComponentModel.DataAnnotations.StringLengthAttribute), true)
                .OfType<System.ComponentModel.DataAnnotations.StringLengthAttribute>().FirstOrDefault()?.MaximumLength ?? 255;
            if (maxLen <= 0) maxLen = 255;
            type = IsSqliteProvider() ? "TEXT" : (maxLen > 2000 ? "TEXT" : $"VARCHAR({maxLen})");
            def = "''";
        }
        else if (t == typeof(bool))
        {
            type = IsSqliteProvider() ? "INTEGER" : "TINYINT(1)";
            def = "0";
        }
        else if (t == typeof(decimal) || t == typeof(double) || t == typeof(float))
        {
            // float and double also become DECIMAL(19,4), not a floating-point column.
            type = "DECIMAL(19,4)";
            def = "0";
        }
        else if (t == typeof(long))
        {
            type = IsSqliteProvider() ? "INTEGER" : "BIGINT";
            def = "0";
        }
        else if (t == typeof(int) || t == typeof(short) || t == typeof(byte) || t.IsEnum)
        {
            // Enums are stored as integers like int, short and byte; any other type, such as
            // DateTime or Guid, falls through to a text column with an empty-string default.
            type = IsSqliteProvider() ? "INTEGER" : "INT";
            def = "0";
        }
        else
        {
            type = IsSqliteProvider() ? "TEXT" : "VARCHAR(255)";
            def = "''";
        }

        // Every result is NOT NULL with a default, so rows already in the table receive that value
        // when the column appears; SQLite identifiers are double-quoted and MySQL ones
        // backtick-quoted.
        if (IsSqliteProvider())
        {
            return $"ALTER TABLE \"{table}\" ADD COLUMN \"{column}\" {type} NOT NULL DEFAULT {def}";
        }
        return $"ALTER TABLE `{table}` ADD COLUMN `{column}` {type} NOT NULL DEFAULT {def}";
    }

    private bool IsSqliteProvider()
    {
        // Matches on a substring of the provider name, so the SQLite provider gives true, Pomelo's
        // MySQL provider gives false, and a null name counts as not SQLite.
        return Database.ProviderName?.Contains("Sqlite", StringComparison.OrdinalIgnoreCase) ?? false;
    }

    /// <summary>
    /// 修复旧库历史遗留：实体已不再映射、但表里仍是 NOT NULL 且无默认值的列，
    /// 保存新记录会触发 "doesn't have a default value"。
    /// 这里探测所有缺默认值的列并补 DEFAULT（仅 MySQL）。
    /// </summary>
    private void FixLegacyUnmappedColumnDefaults()
    {
        try
        {
            // --- SQLite：跳过 ---
            if (IsSqliteProvider()) return;

            // --- MySQL：扫描所有"NOT NULL 且无默认且非主键自增"的列并补默认 ---
            var mappedByTable = BuildMappedColumnsByTable();
            // Columns with these names get a default even when an entity maps them.
            var runtimeOptionalColumns = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                "IsSelected", "is_need_aysn", "pay_cach"
            };
            List<LegacyColumnInfo> rows;
            try
            {
                // Returns only columns that are NOT NULL, have no default, are not primary keys
                // and are not auto-increment; text, blob, JSON and spatial types are left out of
                // the scan.
                rows = Database.SqlQueryRaw<LegacyColumnInfo>(@"SELECT TABLE_NAME AS TableName, COLUMN_NAME AS ColumnName,
                                 COLUMN_TYPE AS ColumnType, DATA_TYPE AS DataType
                          FROM INFORMATION_SCHEMA.COLUMNS
                          WHERE TABLE_SCHEMA = DATABASE()
                            AND IS_NULLABLE = 'NO'
                            AND COLUMN_DEFAULT IS NULL
                            AND COLUMN_KEY <> 'PRI'
                            AND IFNULL(EXTRA, '') NOT LIKE '%auto_increment%'
                            AND DATA_TYPE NOT IN (
                                'text','tinytext','mediumtext','longtext',
                                'blob','tinyblob','mediumblob','longblob',
                                'json','geometry','point','linestring','polygon')").ToList();
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine($"[DB] 扫描无默认值列失败: {ex.Message}");
                // If the scan fails, nothing is altered.
                return;
            }

            foreach (var row in rows)
            {
                if (string.IsNullOrWhiteSpace(row.TableName) || string.IsNullOrWhiteSpace(row.ColumnName)) continue;
                // A column that the model maps for that table is left alone unless
                // runtimeOptionalColumns lists it. A column in the same table that no entity maps,
                // or one named is_need_aysn, is altered.
                if (mappedByTable.TryGetValue(row.TableName, out var mapped) && mapped.Contains(row.ColumnName) &&
                    !runtimeOptionalColumns.Contains(row.ColumnName))
                {
                    continue;
                }

                // Types without a known literal default come back null and are left unchanged.
                var defaultSql = DefaultSqlForMySqlDataType(row.DataType);
                if (defaultSql == null) continue;

                try
                {
                    // MODIFY COLUMN reuses the full ColumnType from the catalog, such as
                    // varchar(64) or int unsigned, so the declared type stays and a default is
                    // added.
                    Database.ExecuteSqlRaw(
                        $"ALTER TABLE `{row.TableName}` MODIFY COLUMN `{row.ColumnName}` {row.ColumnType} NOT NULL DEFAULT {defaultSql}");
                    System.Console.WriteLine($"[DB] 已修复遗留列默认值 {row.TableName}.{row.ColumnName}");
                }
                catch (System.Exception ex)
                {
                    System.Console.WriteLine($"[DB] 修复 {row.TableName}.{row.ColumnName} 失败: {ex.Message}");
                }
            }
        }
        catch (System.Exception ex)
        {
            System.Console.WriteLine($"[DB] FixLegacyUnmappedColumnDefaults 失败: {ex.Message}");
        }
    }

    /// <summary>从当前 EF 模型提取 "表名 → 已映射的数据库列名集合"，用于识别非实体的遗留列</summary>
    private static Dictionary<string, HashSet<string>> BuildMappedColumnsByTable()
    {
        // Keys and column names compare case-insensitively, so catalog names that differ from the
        // model only in case still match.
        var map = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
        foreach (var dbSetProp in typeof(ParkContext).GetProperties())
        {
            // Only DbSet<T> properties of this context count. Each entity contributes the table
            // named by its Table attribute, or the DbSet property's name when there is none.
            if (!dbSetProp.PropertyType.IsGenericType ||
                dbSetProp.PropertyType.GetGenericTypeDefinition() != typeof(DbSet<>))
            {
                continue;
            }

            var entityType = dbSetProp.PropertyType.GetGenericArguments()[0];
            var tableName = entityType.GetCustomAttributes(typeof(TableAttribute), true)
                .OfType<TableAttribute>().FirstOrDefault()?.Name ?? dbSetProp.Name;

            // Several DbSets naming the same table share one column set.
            if (!map.TryGetValue(tableName, out var mapped))
            {
                mapped = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                map[tableName] = mapped;
            }

            foreach (var propInfo in entityType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (propInfo.GetCustomAttributes(typeof(NotMappedAttribute), true).Any()) continue;
                var col = propInfo.GetCustomAttributes(typeof(ColumnAttribute), true)
                    .OfType<ColumnAttribute>().FirstOrDefault();
                // Unlike EnsureEntityMappedColumns, properties without a Column attribute are
                // included under their property name, and key properties are included too, so the
                // set holds every property not marked NotMapped.
                mapped.Add(string.IsNullOrWhiteSpace(col?.Name) ? propInfo.Name : col.Name.Trim());
            }
        }

        return map;
    }

    /// <summary>按 MySQL 数据类型给出合法的默认值字面量；无法安全推断时返回 null（调用方跳过）</summary>
    private static string? DefaultSqlForMySqlDataType(string dataType)
    {
        if (string.IsNullOrWhiteSpace(dataType)) return null;
        // The name is trimmed and lowercased first, so INT and int match. Numeric types get 0,
        // char, varchar, set and enum get an empty string, date and time types get fixed literals,
        // and anything else returns null.
        switch (dataType.Trim().ToLowerInvariant())
        {
            case "int":
            case "bit":
            case "integer":
            case "tinyint":
            case "bigint":
            case "smallint":
            case "mediumint":
            case "year":
                return "0";
            case "decimal":
            case "numeric":
            case "double":
            case "real":
            case "float":
                return "0";
            case "set":
            case "varchar":
            case "char":
            case "enum":
                return "''";
            case "date":
                return "'1970-01-01'";
            case "datetime":
            case "timestamp":
                return "'1970-01-01 00:00:00'";
            case "time":
                return "'00:00:00'";
            default:
                return null;
        }
    }

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        // Options already configured before this call are kept as they are, and nothing below
        // runs.
        if (optionsBuilder.IsConfigured)
        {
            return;
        }

        // Either value is null when the configuration or its key is absent, and null is handled by
        // the provider checks below.
        var connection = AppSetting.Configuration?["ConnectionStrings:DefaultConnection"];
        var provider = AppSetting.Configuration?["ConnectionStrings:Provider"];
        // The environment name falls back from ASPNETCORE_ENVIRONMENT to DOTNET_ENVIRONMENT and
        // then to Production.
        var environment = Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT") ?? Environment.GetEnvironmentVariable("DOTNET_ENVIRONMENT") ?? "Production";

        if (ShouldUseSqlite(provider, environment, connection))
        {
            // SQLite can be chosen while the configured string is a MySQL one, for example when
            // Provider is Sqlite; the default local file is then used instead, as it is for an
            // empty string.
            if (LooksLikeMySqlConnection(connection))
            {
                connection = "Data Source=carparking.dev.db";
            }
            connection = string.IsNullOrWhiteSpace(connection) ? "Data Source=carparking.dev.db" : connection;
            // The path is made absolute against the application directory before
            // EnsureSqliteConcurrencyOptions adjusts the string, so the file location does not
            // depend on the working directory.
            connection = ResolveSqliteConnectionString(connection);
            connection = EnsureSqliteConcurrencyOptions(connection);
            optionsBuilder
                .UseSqlite(connection, sqlite =>
                {
                    sqlite.CommandTimeout(30);
                })
                .UseQueryTrackingBehavior(QueryTrackingBehavior.TrackAll);
            return;
        }

        // The MySQL server version comes from ConnectionStrings:ServerVersion, with a built-in
        // default when the key is absent.
        var serverVersion = ServerVersion.Parse(
            AppSetting.Configuration?["ConnectionStrings:ServerVersion"] ?? "8.0.36-mysql");
        optionsBuilder.UseMySql(connection, serverVersion, null).UseQueryTrackingBehavior(QueryTrackingBehavior.TrackAll);
    }

    private static bool ShouldUseSqlite(string? provider, string environment, string? connection)
    {
        // Order of precedence: an explicit Provider wins, then a MySQL-looking string, then the
        // Development environment, then a SQLite-looking string. With no Provider in Production,
        // Data Source=park.db gives SQLite, while no connection string at all gives MySQL.
        if (string.Equals(provider, "Sqlite", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        if (string.Equals(provider, "MySql", StringComparison.OrdinalIgnoreCase)
            || string.Equals(provider, "MySQL", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        if (LooksLikeMySqlConnection(connection))
        {
            return false;
        }

        if (string.Equals(environment, "Development", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        return LooksLikeSqliteConnection(connection);
    }

    private static bool LooksLikeMySqlConnection(string? connection)
    {
        // Case-insensitive keyword check: server=, Uid= or User ID=, or database= together with
        // port=, mark the string as MySQL; Data Source=park.db matches none of them.
        return !string.IsNullOrWhiteSpace(connection)
               && (connection.Contains("server=", StringComparison.OrdinalIgnoreCase)
                   || connection.Contains("Server=", StringComparison.OrdinalIgnoreCase)
                   || connection.Contains("Uid=", StringComparison.OrdinalIgnoreCase)
                   || connection.Contains("User ID=", StringComparison.OrdinalIgnoreCase)
                   || (connection.Contains("database=", StringComparison.OrdinalIgnoreCase)
                       && connection.Contains("port=", StringComparison.OrdinalIgnoreCase)));
    }

    private static bool LooksLikeSqliteConnection(string? connection)
    {
        // A string counts as SQLite only when it names a Data Source and has none of the MySQL
        // keywords.
        return !string.IsNullOrWhiteSpace(connection)
               && connection.Contains("Data Source=", StringComparison.OrdinalIgnoreCase)
               && !LooksLikeMySqlConnection(connection);
    }

    /// <summary>
    /// 多线程共用 SQLite 文件时，未指定等待时间则加上 Default Timeout，写锁冲突时等待而不是立即失败。
    /// </summary>
    private static string EnsureSqliteConcurrencyOptions(string connectionString)
    {
        if (connectionString.Contains("Default Timeout", StringComparison.OrdinalIgnoreCase))
        {
            return connectionString;
        }
        return connectionString.TrimEnd(';') + ";Default Timeout=30";
    }

    private static string ResolveSqliteConnectionString(string connectionString)
    {
        var key = "Data Source=";
        // Only the first Data Source= entry is considered, and the key match ignores case.
        var index = connectionString.IndexOf(key, StringComparison.OrdinalIgnoreCase);
        if (index < 0)
        {
            return connectionString;
        }

        var pathStart = index + key.Length;
        var pathEnd = connectionString.IndexOf(';', pathStart);
        // For Data Source="data/park.db";Cache=Shared, rawPath becomes data/park.db after spaces
        // and quotes are trimmed; with no semicolon, the path runs to the end of the string.
        var rawPath = (pathEnd < 0 ? connectionString[pathStart..] : connectionString[pathStart..pathEnd]).Trim();
        rawPath = rawPath.Trim('"');
        if (string.IsNullOrWhiteSpace(rawPath))
        {
            return connectionString;
        }

        // Blank and already-rooted paths leave the connection string unchanged.
        if (Path.IsPathRooted(rawPath))
        {
            return connectionString;
        }

        // Continuing the example, the path becomes the application directory plus data/park.db,
        // and the data folder is created first because SQLite will not create missing folders.
        var resolvedPath = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, rawPath));
        var dir = Path.GetDirectoryName(resolvedPath);
        if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
        {
            Directory.CreateDirectory(dir);
        }

        var prefix = connectionString[..pathStart];
        var suffix = pathEnd < 0 ? string.Empty : connectionString[pathEnd..];
        // The original prefix and suffix are kept, so ;Cache=Shared survives, while quotes around
        // the old path are dropped because only the resolved path is inserted.
        return prefix + resolvedPath + suffix;
    }
}
