using System;
using System.Collections.Generic;
using System.Linq;

using Belrezo.AvenueClient.AppServices;
using Belrezo.Common.Objects;
using Belrezo.Common.Search;
using Xunit;

namespace Belrezo.AvenueClient.Tests
{
    [Collection("LocalStore")]
    public class ContentManagerTests
    {
        public ContentManagerTests()
        {
            TestHome.Ensure();
            Assert.True(ContentManager.CheckDatabase());
        }

        [Fact]
        public void Settings_are_saved_and_read_back()
        {
            Assert.True(ContentManager.Settings_Set("MachineId", "abc"));
            Assert.True(ContentManager.Settings_Set("MachineId", "def"));
            Assert.Equal("def", ContentManager.Settings_Get("MachineId"));
        }
    }
}
