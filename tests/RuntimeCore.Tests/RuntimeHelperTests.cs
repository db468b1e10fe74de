using System.ComponentModel;
using System.Xml.Linq;
using MQTTnet.Protocol;
using Obdenix.Runtime;
using Obdenix.Runtime.ConnectionManager;
using Obdenix.Runtime.Core.DataClients.MQTT;
using Xunit;

namespace RuntimeCore.Tests;

public class RuntimeHelperTests
{
    private static MqttListElement MqttList(string topicFilter, MqttQualityOfServiceLevel qos)
    {
        var element = new MqttListElement { Name = "list" + topicFilter + qos, Subscriptions = new MqttListElementSubscriptionTopicCollection() };
        element.Subscriptions.Add(new MqttListElementSubscriptionTopic { Title = "value", TopicFilter = topicFilter, QosLevel = qos });
        return element;
    }

    [Fact]
    public void Mqtt_multi_level_wildcard_also_receives_its_parent_level()
    {
        var tree = new MqttConnectionTopicTreeRoot();
        var element = MqttList("plant/line1/#", MqttQualityOfServiceLevel.AtLeastOnce);
        tree.Add(element);

        Assert.Contains(element, tree.GetAffectedListElements("plant/line1").Keys);
    }

    [Fact]
    public void Mqtt_same_filter_under_two_qos_levels_is_one_subscription_at_the_higher_level()
    {
        var tree = new MqttConnectionTopicTreeRoot();
        tree.Add(MqttList("plant/temperature", MqttQualityOfServiceLevel.AtMostOnce));
        tree.Add(MqttList("plant/temperature", MqttQualityOfServiceLevel.AtLeastOnce));

        var subscriptions = tree.GetCurrentSubscriptions();

        Assert.Equal(MqttQualityOfServiceLevel.AtLeastOnce, Assert.Single(subscriptions).Value);
    }

    [Fact]
    public void Mqtt_datapath_selecting_an_attribute_gives_an_empty_value()
    {
        Assert.Equal(string.Empty, MqttClientConnection.CleanAndApplyDatapathToMessage("/reading/@unit", "<reading unit=\"C\">21.5</reading>"));
    }

    [Fact]
    public void Encrypted_file_with_a_damaged_body_does_not_decrypt()
    {
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".enc");
        CryptoHelper.EncryptAndSignTextToFile("{\"setting\":1}", path, "secret");
        var bytes = File.ReadAllBytes(path);
        File.WriteAllBytes(path, bytes.Take(36).Concat(new byte[] { 1, 2, 3 }).ToArray());

        Assert.False(CryptoHelper.DecryptAndValidateFromFile(path, "secret", out _));
        File.Delete(path);
    }

    [Fact]
    public void Mail_connection_password_reads_as_the_Designer_encrypts_it_and_plain_text_still_loads()
    {
        string Json(string password) => "{\"mail\":{\"ElementTypeName\":\"Obdenix.Designer.ConnectionManager.MailConnectionInfo\",\"Server\":\"imap.example.test\",\"UserName\":\"user\",\"Password\":\"" + password + "\"}}";

        var encrypted = Assert.IsType<MailConnection>(Assert.Single(Obdenix.Runtime.Helpers.JsonHelper.DeserializeConnections(Json(Obdenix.Common.CryptoBase.EncryptText("mail secret")))));
        var plain = Assert.IsType<MailConnection>(Assert.Single(Obdenix.Runtime.Helpers.JsonHelper.DeserializeConnections(Json("mail secret"))));

        Assert.Equal("mail secret", encrypted.Password);
        Assert.Equal("mail secret", plain.Password);
        Assert.DoesNotContain("mail secret", Newtonsoft.Json.JsonConvert.SerializeObject(encrypted));
    }

    [Fact]
    public void Collection_reports_its_count_after_notifications_are_enabled_again()
    {
        var items = new DataElementCollection();
        var changed = new List<string?>();
        ((INotifyPropertyChanged)items).PropertyChanged += (_, e) => changed.Add(e.PropertyName);

        using (items.BeginDisableNotifications())
        {
            items.Add(new StringElement { Name = "a" });
        }

        Assert.Contains("Count", changed);
    }

    [Fact]
    public void Collection_with_an_unnamed_element_still_takes_named_ones()
    {
        var items = new DataElementCollection();
        items.AddOrIgnore(new StringElement(), true);

        Assert.True(items.AddOrIgnore(new StringElement { Name = "a" }));
        Assert.True(items.AddOrUpdate(new StringElement { Name = "b" }));
    }
    [Fact]
    public void Beckhoff_list_loads_stored_variables_with_their_selection()
    {
        var element = BeckhoffListElement.FromXml(XElement.Parse("""
            <BeckhoffList Name="Line">
              <Program Name="MAIN">
                <Variables>
                  <Variable Name="speed" Path="MAIN.speed" IsSelected="True" />
                  <Variable Name="temp" Path="MAIN.temp" IsSelected="False" />
                </Variables>
              </Program>
            </BeckhoffList>
            """))!;

        Assert.Equal([true, false], element.SelectedProgram!.BeckhoffVariableCollection!.Select(v => v.IsSelected));
    }

    [Fact]
    public async Task Beckhoff_list_keeps_its_rows_when_the_plc_read_fails()
    {
        var app = TestRuntime.Start();
        var previous = app.ConnectionCollection;
        app.ConnectionCollection = new ConnectionCollection { new BeckhoffConnection { Id = "plc", AMSNetID = "5.1.2.3.1.1", ADSPort = 851 } };
        try
        {
            var element = BeckhoffListElement.FromXml(XElement.Parse("""
                <BeckhoffList Name="Line">
                  <ConnectionId>plc</ConnectionId>
                  <Columns>
                    <Column Name="speed" ElementName="speed" DataType="Number" />
                  </Columns>
                </BeckhoffList>
                """))!;
            element.SelectedProgram = new BeckhoffProgram { Name = "MAIN" };
            element.SelectedProgram.BeckhoffVariableCollection!.Add(new BeckhoffVariable { Name = "speed", Path = "MAIN.speed", IsSelected = true });
            var row = new ObjectElement();
            row.Add(element.Columns["speed"].CreateProperty(1500));
            element.Items.Add(row);

            await element.ReloadAsync();

            Assert.Equal(1500d, Convert.ToDouble(Assert.Single(element.Items)["speed"].Value));
        }
        finally
        {
            app.ConnectionCollection = previous;
        }
    }

    [Fact]
    public void Script_block_between_literal_text_counts_as_code()
    {
        Assert.True(ScriptHelper.ContainsCode("Line #{ return 1 }# stopped"));
    }

    [Fact]
    public void Oracle_password_with_a_semicolon_comes_back_whole()
    {
        var helper = new OracleDataHelper();
        var connectionString = helper.CreateConnectionString("dbhost", 1521, "ORCL", "scott", "pa;ss");

        helper.RestoreFromOracleConnectionString(connectionString, out _, out _, out _, out var userName, out var password);

        Assert.Equal("scott", userName);
        Assert.Equal("pa;ss", password);
    }
}
