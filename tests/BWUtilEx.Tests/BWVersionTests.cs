/*
 * Checks that BWVersion splits a four-part string into Major, Minor, BuildNo and Revision and
 * formats them as short and long strings. It also checks how CompareTo orders versions that share
 * a Name and ReleaseDate, and that a version with another Name, or null, compares as INCOMPATIBLE.
 */
using BWUtilEx;
using Xunit;

public class BWVersionTests
{
    [Fact]
    public void ParsesFormatsAndCompares()
    {
        var v = new BWVersion("1.2.3.4") { Name = "client" };
        Assert.Equal(1, v.Major);
        Assert.Equal(2, v.Minor);
        Assert.Equal(3, v.BuildNo);
        Assert.Equal(4, v.Revision);
        // The short string "1.2.4" drops the build number 3, which appears only at the end of the
        // long string.
        Assert.Equal("1.2.4", v.ShortVersionString);
        Assert.EndsWith("Build: 3", v.LongVersionString);

        // ReleaseDate is copied from v, so the two versions differ only in their numbers.
        var newer = new BWVersion("1.3.0.0") { Name = "client", ReleaseDate = v.ReleaseDate };
        Assert.Equal(BWVersion.LOWER_THAN, v.CompareTo(newer));
        Assert.Equal(BWVersion.GREATER_THAN, newer.CompareTo(v));
        var same = new BWVersion("1.2.3.4") { Name = "client", ReleaseDate = v.ReleaseDate };
        Assert.Equal(BWVersion.EQUALS, v.CompareTo(same));
        Assert.Equal(BWVersion.INCOMPATIBLE, v.CompareTo(new BWVersion("1.2.3.4") { Name = "server" }));
        Assert.Equal(BWVersion.INCOMPATIBLE, v.CompareTo(null));
    }
}
