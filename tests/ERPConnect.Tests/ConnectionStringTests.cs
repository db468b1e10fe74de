using System;
using System.Linq;
using ERPConnect;
using Xunit;

namespace ERPConnect.Tests
{
    public class ConnectionStringTests
    {
        [Fact]
        public void SettingsSurviveTheConnectionString()
        {
            using var connection = new R3Connection("sap.example", 3, "USER", "pass \"word\" \\x", "DE", "100")
            {
                SAProuterString = "/H/router/S/3299",
            };

            using var copy = R3Connection.FromConnectionString(connection.ToConnectionString());

            Assert.Equal("sap.example", copy.Host);
            Assert.Equal(3, copy.SystemNumber);
            Assert.Equal("USER", copy.UserName);
            Assert.Equal("pass \"word\" \\x", copy.Password);
            Assert.Equal("DE", copy.Language);
            Assert.Equal("100", copy.Client);
            Assert.Equal("/H/router/S/3299", copy.SAProuterString);
            Assert.False(copy.UsesLoadBalancing);
        }

        [Fact]
        public void QuotedValuesKeepUnknownEscapes()
        {
            var pairs = R3Connection.ToParameters("USER=abc PASSWD=\"a\\\"b\\nc\" LANG=").ToList();

            Assert.Equal(new[] { "abc", "a\"b\\nc", string.Empty }, pairs.Select(p => p.Value));
        }

        [Theory]
        [InlineData("USER")]
        [InlineData("USER=\"open")]
        [InlineData("US ER=x")]
        public void MalformedStringsAreRejected(string connectionString)
        {
            Assert.Throws<ArgumentException>(() => R3Connection.ToParameters(connectionString).ToList());
        }

        [Fact]
        public void CloneKeepsLogonTicketAndRouting()
        {
            using var connection = new R3Connection
            {
                MessageServer = "m",
                MessageServerService = "3600",
                SAProuterString = "/H/router/S/3299",
                LogonTicket = "ticket",
                UsesLoadBalancing = true,
            };

            using var clone = connection.Clone();

            Assert.Equal("3600", clone.MessageServerService);
            Assert.Equal("/H/router/S/3299", clone.SAProuterString);
            Assert.Equal("ticket", clone.LogonTicket);
        }

        [Fact]
        public void CpicConnectTimeoutIsGivenInSeconds()
        {
            var before = Environment.GetEnvironmentVariable("CPIC_CONNECT_TIMEOUT");
            try
            {
                Global.SetCpicConnectTimeout(5000);

                Assert.Equal("5", Environment.GetEnvironmentVariable("CPIC_CONNECT_TIMEOUT"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("CPIC_CONNECT_TIMEOUT", before);
            }
        }

        [Fact]
        public void LastHostKindWins()
        {
            using var connection = R3Connection.FromConnectionString("ASHOST=a SYSNR=00 MSHOST=m R3NAME=PRD GROUP=SPACE");

            Assert.True(connection.UsesLoadBalancing);
            Assert.Equal("m", connection.MessageServer);
            Assert.Throws<InvalidParameterException>(() => R3Connection.FromConnectionString("SYSNR=-1"));
        }
    }
}
