using MidaRo.Business.Common;
using Xunit;

namespace MidaRo.Tests.Business
{
    public class StorageManagerTests
    {
        [Fact]
        public void InvalidFileNameCharactersBecomeUnderscores()
        {
            Assert.Equal("a_b_c_d_e_f_g_h_i_j_k", StorageManager.MakeValidFilename("a<b>c:d/e\\f|g?h*i\"j\tk"));
            Assert.Equal("Log 2026-12-14 08.15", StorageManager.MakeValidFilename("Log 2026-12-14 08.15"));
        }
    }
}
