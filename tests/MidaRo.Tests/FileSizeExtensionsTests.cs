/*
 * ToMegabytes divides by 1024 × 1024, so 3145728 bytes give 3.0.
 */
using MidaRo.Infrastructure;
using Xunit;

namespace MidaRo.Tests;

public class FileSizeExtensionsTests
{
    [Fact]
    public void UpdateSizeIsShownInBinaryMegabytes()
    {
        Assert.Equal(3.0f, 3145728.ToMegabytes());
    }
}
