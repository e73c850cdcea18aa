using PrireTix.Here;
using PrireTix.Views;

namespace PrireTix.Tests;

public class StartTests : AppTest
{
    [Fact]
    public void NewInstallWindowShowsTrialActivationPage()
    {
        Host.Start();

        Assert.IsType<TrialActivationPage>(Host.WindowPage);
    }
}
