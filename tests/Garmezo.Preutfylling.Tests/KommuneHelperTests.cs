/*
 * Pins GetUniqueKommuneId's format: code "0" stays "0", no start date gives code_name, and
 * otherwise the id is code_startYear_endYear_name, with "*" as the end year when no end date is
 * given.
 */
using System;
using Xunit;

namespace Garmezo.Preutfylling.Tests
{
    public class KommuneHelperTests
    {
        [Fact]
        public void GetUniqueKommuneId_FollowsItsRules()
        {
            Assert.Equal("0", KommuneHelper.GetUniqueKommuneId(new DateTime(2000, 1, 1), null, "0", "Ukjent"));
            Assert.Equal("0301_Oslo", KommuneHelper.GetUniqueKommuneId(null, new DateTime(2019, 1, 1), "0301", "Oslo"));
            Assert.Equal("1601_1964_2017_Trondheim", KommuneHelper.GetUniqueKommuneId(new DateTime(1964, 1, 1), new DateTime(2017, 12, 31), "1601", "Trondheim"));
            Assert.Equal("5001_2018_*_Trondheim", KommuneHelper.GetUniqueKommuneId(new DateTime(2018, 1, 1), null, "5001", "Trondheim"));
        }
    }
}
