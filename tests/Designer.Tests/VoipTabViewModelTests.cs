using Obdenix.Designer.Views.ViewModels.ManageBox;
using Xunit;

namespace Obdenix.Designer.Tests;

/// <summary>
/// The box's phone tab loads its settings into VOIPTabViewModel (as VOIPTabView.LoadDataAsync
/// does) and offers them for saving when HasChanges is true.
/// </summary>
public class VoipTabViewModelTests
{
    [Fact]
    public void A_user_name_entered_after_an_empty_one_was_loaded_is_a_change()
    {
        var viewModel = new VOIPTabViewModel
        {
            UserName = "",
            CallerName = "Gate",
            STUNServer = "stun.example.org",
            Password = "secret",
            VoipProvider = "sip.example.org"
        };
        Assert.False(viewModel.HasChanges());

        viewModel.UserName = "alice";

        Assert.True(viewModel.HasChanges());
    }
}
