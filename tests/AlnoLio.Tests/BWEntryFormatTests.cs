/*
 * Checks the internal numeric entry format through its BWEntryFormat face: setValue and getValue
 * place a number between the mask's header and trailer, processKey accepts or refuses single typed
 * characters at the caret, and updateContent regroups the text and checks the range and the
 * decimal count. Each test builds its format with create, which calls setFormat and then setRange.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using AlnoLio;
using Xunit;

public class BWEntryFormatTests
{
    /// <summary>
    /// xUnit makes a new instance for every fact, so this runs before each test; under the
    /// invariant culture ',' groups digits and '.' separates decimals.
    /// </summary>
    public BWEntryFormatTests()
    {
        // The number format reads its separators once, from the culture of its first use.
        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
    }

    /// <summary>
    /// Passing true to CreateInstance lets it use the type's non-public parameterless constructor.
    /// </summary>
    static BWEntryFormat create(string fmt, string min, string max)
    {
        // BWEntryNumFormat is internal; the entry controls hold it as a BWEntryFormat.
        BWEntryFormat f = (BWEntryFormat)Activator.CreateInstance(typeof(BWEntryFormat).Assembly.GetType("AlnoLio.BWEntryNumFormat"), true);
        f.setFormat(fmt);
        f.setRange(min, max);
        return f;
    }

    /// <summary>
    /// Starts with a selection length of 0, so the character is inserted at i0 rather than
    /// replacing text; s and i0 come back changed through the refs.
    /// </summary>
    static int key(BWEntryFormat f, char c, ref string s, ref int i0)
    {
        int sel = 0;
        return f.processKey(new KeyPressEventArgs(c), ref s, ref i0, ref sel);
    }

    [Fact]
    public void ValidNumberIsShownInTheMaskBetweenHeaderAndTrailer()
    {
        BWEntryFormat f = create("EUR #,##0.00 net", null, null);
        string s = f.setValue("1234.5");
        // The value keeps its one decimal and is not padded to the two zeros of the mask.
        Assert.Equal("EUR 1,234.5 net", s);
        Assert.Equal(1234.5, f.getValue(s));
        // A value that is not a number leaves only the header and the trailer.
        Assert.Equal("EUR  net", f.setValue("abc"));
    }

    [Fact]
    public void TypedDigitReplacesTheSelectionAndIsFormatted()
    {
        BWEntryFormat f = create("#,##0.00 EUR", null, null);
        string s = "129 EUR";
        // Caret 2 with a selection of 1 covers the '9' of "129", so the typed '3' replaces it.
        int i0 = 2, sel = 1;
        Assert.Equal(3, f.processKey(new KeyPressEventArgs('3'), ref s, ref i0, ref sel));
        Assert.Equal("123 EUR", s);
        Assert.Equal(0, sel);
        Assert.Equal(3, key(f, '4', ref s, ref i0));
        Assert.True(f.updateContent(ref s, ref i0, s.Length));
        Assert.Equal("1,234 EUR", s);
        // After regrouping to "1,234 EUR", 5 is the position just behind the 4.
        Assert.Equal(5, i0);
    }

    [Fact]
    public void OtherCharactersAndKeysOutsideTheFlowAreRefused()
    {
        BWEntryFormat f = create("EUR #,##0", null, null);
        string s = "EUR 12";
        int i0 = 5, sel = 0;
        KeyPressEventArgs e = new KeyPressEventArgs('x');
        Assert.Equal(0, f.processKey(e, ref s, ref i0, ref sel));
        // Handled is set, so the text box drops the character as well.
        Assert.True(e.Handled);
        Assert.Equal(0, key(f, '-', ref s, ref i0));    // a sign only at the start of the flow
        i0 = 2;
        Assert.Equal(0, key(f, '5', ref s, ref i0));    // caret in the header
        i0 = 4;
        // Position 4 is the first one after the header "EUR ", so a backspace there would delete
        // header text.
        Assert.Equal(0, key(f, '\b', ref s, ref i0));   // backspace stops at the header
        Assert.Equal("EUR 12", s);
        // From the same position, a '-' is accepted because it stands at the start of the number.
        Assert.Equal(3, key(f, '-', ref s, ref i0));
        Assert.Equal("EUR -12", s);
    }

    [Fact]
    public void ValuesOutsideTheRangeOrWithTooManyDecimalsAreRefused()
    {
        BWEntryFormat f = create("#,##0.00", "0", "100");
        string s = "100";
        int i0 = 3;
        Assert.Equal(3, key(f, '0', ref s, ref i0));
        // The key itself is accepted, but updateContent refuses "1000" because it exceeds the
        // maximum of 100.
        Assert.False(f.updateContent(ref s, ref i0, s.Length));
        s = "-5";
        Assert.False(f.updateContent(ref s, ref i0, s.Length));
        s = "1.234";
        // "1.234" has three decimals, while the mask allows two.
        Assert.False(f.updateContent(ref s, ref i0, s.Length));
        s = "99.5";
        Assert.True(f.updateContent(ref s, ref i0, s.Length));
        Assert.Equal("99.5", s);
        s = "1.50";                                     // typed trailing zeros stay
        Assert.True(f.updateContent(ref s, ref i0, s.Length));
        Assert.Equal("1.50", s);
    }
}
