namespace WelbeRia.PowerSyncPro.Driver.ActiveDirectory.Tests;

public class RangedAttributeTests
{
    // The import pages a large multi-valued attribute on from the end its ranged name gives.
    [Theory]
    [InlineData("member;range=0-1499", 1499)]
    [InlineData("member;range=1500-*", null)]
    [InlineData("member", null)]
    [InlineData("member;range=1500", null)]
    public void GetRangeEnd_ReadsTheEndOfARangedName(string propertyName, int? expected)
    {
        Assert.Equal(expected, ActiveDirectoryConstants.GetRangeEnd(propertyName));
    }
}
