/*
 * Rules of the Comm helpers that the lane, fee and record jobs rest on: amount and currency text,
 * date and Unix-stamp conversions, plate normalising, the MD5 digest and capture-image URLs.
 */
using CarParking.Comm.Extension;
using CarParking.Comm.Helper;
using Xunit;

namespace CarParking.Tests
{
    /// <summary>
    /// Only static helpers are exercised here, so no database is needed; CurrencyHelper keeps its
    /// settings in static state, which the first test sets and then puts back.
    /// </summary>
    public class CommTests
    {
        [Fact]
        public void AmountTextUsesTheCountrysCurrency()
        {
            // CountryCode and CurrencyDisplayType are process-wide static settings; the last two
            // lines restore the empty code and type 0 so that later tests format amounts as
            // before.
            CurrencyHelper.CountryCode = "US";
            CurrencyHelper.CurrencyDisplayType = 1;
            // Display type 1 writes the amount with two decimals and the symbol after it, so 12.5
            // becomes "12.50$", while type 2 shows the code instead.
            Assert.Equal("12.50$", CurrencyHelper.FormatAmount(12.5m));
            CurrencyHelper.CurrencyDisplayType = 2;
            Assert.Equal("USD", CurrencyHelper.GetCurrencyDisplay());
            CurrencyHelper.CountryCode = "";
            CurrencyHelper.CurrencyDisplayType = 0;
        }

        [Fact]
        public void UnixStampsRoundTripAndNoEndDateStaysUnlimited()
        {
            var t = new DateTime(2024, 3, 5, 14, 30, 15);
            long stamp = t.ToUnixTimeStamp();
            Assert.Equal(t, stamp.FromUnixTimeStamp());
            // The same stamp times 1000, read as milliseconds, converts back to the same time, so
            // FromUnixTimeStamp accepts both scales.
            Assert.Equal(t, (stamp * 1000).FromUnixTimeStamp());
            // DateTime.MaxValue has to come back with year 9999, so a stored end date meaning no
            // end still reads as unlimited after a round trip.
            Assert.Equal(9999, DateTime.MaxValue.ToUnixTimeStamp().FromUnixTimeStamp().Year);
            Assert.Equal(new DateTime(2024, 3, 5), t.ToDateZero());
            Assert.Equal(t, "2024-03-05 14:30:15".ToDateTime());
        }

        [Fact]
        public void PlatesAreNormalised()
        {
            // The padded placeholder text and null both become NoPlate, so callers can compare
            // with NoPlate instead of checking for null.
            Assert.Equal(PlateNoHelper.NoPlate, PlateNoHelper.Normalize(" _无_ "));
            Assert.Equal(PlateNoHelper.NoPlate, PlateNoHelper.Normalize(null));
            Assert.Equal("粤B12345", PlateNoHelper.Normalize("粤B12345?"));
            // ToCarNo folds full-width letters and digits to ASCII, raises lowercase to upper and
            // maps the traditional province character to the simplified one.
            Assert.Equal("粤B12345", Formatter.ToCarNo("粵ｂ１２３４５"));
        }

        [Fact]
        public void Md5IsLowercaseHex()
        {
            Assert.Equal("21232f297a57a5a743894a0e4a801fc3", Md5Helper.Encrypt("admin"));
        }

        [Fact]
        public void DriveImagePathsKeepTheirFolders()
        {
            // Two files of the same name under different camera folders must give different URLs:
            // the folder part of the drive path is kept, with backslashes turned to slashes.
            string cam1 = RecordImagePath.ToPublicUrl(@"D:\pics\cam1\001.jpg"), cam2 = RecordImagePath.ToPublicUrl(@"D:\pics\cam2\001.jpg");
            Assert.EndsWith("/pics/cam1/001.jpg", cam1);
            Assert.NotEqual(cam1, cam2);
        }
    }
}
