using MidaRo.Infrastructure;
using Xunit;

namespace MidaRo.Tests;

public class FileSizeExtensionsTests
{
    [Fact]
    public void UpdateSizeIsShownInBinaryMegabytes()
    {
        Assert.Equal(3.0f, 3145728.ToMegabytes());
        Assert.Equal(1.5f, 1536.ToKilobytes());
        Assert.Equal(-2.0f, (-2147483648).ToGigabytes());
    }
}
