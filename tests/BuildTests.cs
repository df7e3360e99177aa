using System;
using Xunit;

namespace Tests
{
    public class BuildTests
    {
        [Fact]
        public void CoreLibraryLoads()
        {
            Assert.Equal("cysafen", typeof(cysafen.ToastLevel).Assembly.GetName().Name);
        }
    }
}
