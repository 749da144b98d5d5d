/*
 * Checks how the tab container orders tabs by process group and how it keeps the selection. Each
 * tab carries a BWPrcInfo whose arguments hold its group id, and the container builds from these
 * the index and IsLast values that the tests read.
 */
using System;
using System.Collections;
using System.Reflection;
using AlnoLio;
using Xunit;

public class BWExtTabTests
{
    /// <summary>
    /// Passes the default render parameters to the non-public constructor.
    /// </summary>
    static BWExtTabContainer strip()
    {
        // The tab strip makes its container through the internal constructor.
        return (BWExtTabContainer)Activator.CreateInstance(typeof(BWExtTabContainer), BindingFlags.Instance | BindingFlags.NonPublic,
            null, new object[] { BWExtTabStripRenderParams.Default }, null);
    }

    static BWExtTab tab(BWExtTabContainer c, string group)
    {
        Hashtable args = new Hashtable();
        // With a null group, the key is left out of the arguments entirely.
        if (group != null) args[BWPrcInfo.EVT_PARAM_GROUP_ID] = group;
        return c.add(new BWExtTab(group) { CurrentProcess = new BWPrcInfo(args) });
    }

    [Fact]
    public void TabJoinsTheEndOfItsGroup()
    {
        BWExtTabContainer c = strip();
        BWExtTab a = tab(c, "g1"), b = tab(c, null), d = tab(c, "g2"), e = tab(c, "g1");
        // e, the second g1 tab, takes index 2 and pushes d to 3, so b stays between a and e.
        Assert.Equal(new[] { 0, 1, 2, 3 }, new[] { a.Index, b.Index, e.Index, d.Index });
        Assert.True(d.IsLast);
        Assert.False(e.IsLast);
    }

    [Fact]
    public void OneTabAtMostIsSelected()
    {
        BWExtTabContainer c = strip();
        BWExtTab a = tab(c, null), b = tab(c, null);
        c.select(false, t => t == a);
        // Selecting b clears a even though the predicate never mentions a.
        c.select(false, t => t == b);
        Assert.True(b.IsSelected);
        Assert.False(a.IsSelected);
    }
}
