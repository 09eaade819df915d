/*
 * Pins MoneyConversions behaviour under the pl-PL culture with its comma decimal mark, while
 * expected texts group thousands with dots. Cases cover cleaning typed text, conversion to and
 * from the point-decimal SQL form, parsing, two rounding rules and formatting.
 */
using System.Globalization;
using BasicConversions;
using Xunit;

public class MoneyConversionsTests
{
    public MoneyConversionsTests()
    {
        // Callers run with a comma decimal mark; the library reads and writes in the thread culture.
        CultureInfo.CurrentCulture = new CultureInfo("pl-PL");
    }

    [Fact]
    public void PrepareTextCleansTypedAmounts()
    {
        // The space is dropped, the fraction padded to two places and thousands regrouped with a
        // dot.
        Assert.Equal("1.234,50", MoneyConversions.PrepareText("1 234,5", 2, true));
        // Three decimals are cut to two by rounding, 12.345,678 giving 12.345,68, and true keeps
        // the minus; with false it is dropped.
        Assert.Equal("-12.345,68", MoneyConversions.PrepareText("-12.345,678", 2, true));
        Assert.Equal("5,00", MoneyConversions.PrepareText("-5", 2, false));
        Assert.Equal(string.Empty, MoneyConversions.PrepareText("abc", 2, true));
    }

    [Fact]
    public void SqlTextBothWays()
    {
        Assert.Equal("22254.25", MoneyConversions.ChangeDecimalToSQL("22.254,25"));
        // A lone minus gives 0.00 here but empty text from ConvertToSQL, which also keeps the
        // given decimals unpadded.
        Assert.Equal("0.00", MoneyConversions.ChangeDecimalToSQL("-"));
        Assert.Equal("-1234.5", MoneyConversions.ConvertToSQL("-1.234,5"));
        Assert.Equal(string.Empty, MoneyConversions.ConvertToSQL("-"));
        Assert.Equal("22254,25", MoneyConversions.ChangeSQLToDecimal("22254.25"));
        Assert.Equal("0,00", MoneyConversions.ChangeSQLToDecimal("-"));
        Assert.Equal("1234,5", MoneyConversions.ConvertFromSQL("1234.5"));
        Assert.Equal(string.Empty, MoneyConversions.ConvertFromSQL(""));
    }

    [Fact]
    public void ParsesCultureText()
    {
        Assert.Equal(1234.5m, MoneyConversions.ConvertToDecimal("1.234,5"));
        Assert.Equal(0m, MoneyConversions.ConvertToDecimal("-"));
        Assert.False(MoneyConversions.IsDecimal("12a"));
        Assert.Equal(1234, MoneyConversions.ToInt("1.234"));
    }

    [Fact]
    public void RoundsHalfToEvenOrMoneyHalfUp()
    {
        // Round and RoundToDecimal go to the even neighbour, 2,345 to 2,34; RoundToMoney rounds
        // halves away from zero, 2,345 to 2,35 and -2,345 to -2,35.
        Assert.Equal("2,34", MoneyConversions.Round("2,345", 2));
        Assert.Equal(2.34m, MoneyConversions.RoundToDecimal("2,345"));
        Assert.Equal("2,35", MoneyConversions.RoundToMoney("2,345").ToString());
        Assert.Equal("-2,35", MoneyConversions.RoundToMoney(-2.345m, 2).ToString());
        // A fraction that overflows carries into the integer part, away from zero.
        Assert.Equal("2,00", MoneyConversions.RoundToMoney(1.995m, 2).ToString());
        Assert.Equal("-2,00", MoneyConversions.RoundToMoney(-1.995m, 2).ToString());
        Assert.Equal("-1,00", MoneyConversions.RoundToMoney(-0.995m, 2).ToString());
        // With zero places the fraction is dropped and a carry adds no decimals.
        Assert.Equal("3", MoneyConversions.RoundToMoney(2.5m, 0).ToString());
        Assert.Equal("-2", MoneyConversions.RoundToMoney(-2.4m, 0).ToString());
        // RoundToInt also rounds to even: 2,5 gives 2 and 3,5 gives 4.
        Assert.Equal("2", MoneyConversions.RoundToInt("2,5"));
        Assert.Equal("4", MoneyConversions.RoundToInt("3,5"));
    }

    [Fact]
    public void FormatsWithSeparators()
    {
        Assert.Equal("1.234.567,89", MoneyConversions.AddSeparator("1234567,891", 2));
        Assert.Equal("2,35", MoneyConversions.AddSeparatorMoney("2,345", 2));
        // The amounts are summed with empty text and a lone minus as zero: 1234,50 - 34,505 =
        // 1199,995, rounded half up to 1.200,00.
        Assert.Equal("1.200,00", MoneyConversions.AddSeparatorMoney("1.234,50", "", "-", "-34,505"));
        Assert.Equal("-1.234,5", MoneyConversions.AddThousandsSeparator("-1234,5"));
        // As text is typed, a separator already in place keeps its group.
        Assert.Equal("1.234.567", MoneyConversions.AddThousandsSeparator("123.4567", true));
        Assert.Equal("5,00", MoneyConversions.AddZeros("5"));
        Assert.Equal("0,00", MoneyConversions.AddZeros(""));
        // Trailing zeros go, and the comma too when nothing is left: 12,00 gives 12, while 12,50
        // gives 12,5.
        Assert.Equal("12", MoneyConversions.TrimZiros("12,00"));
        Assert.Equal("12,5", MoneyConversions.TrimZiros("12,50"));
    }
}
