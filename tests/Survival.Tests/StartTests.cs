using Survival.Views.UIView;
using Xunit;

namespace Survival.Tests
{
    public class StartTests : GameTest
    {
        [Fact]
        public void SceneStartsThroughInstallerAndOpensTheOfferAfterItsDelay()
        {
            var offer = Get<UISpecialOffer>();
            Frames(2.4f);
            Assert.False(offer.gameObject.activeSelf);
            Frames(0.2f);
            Assert.True(offer.gameObject.activeSelf);
            Assert.Equal("$4.99", Text(offer, "_realMoneyCost"));
        }
    }
}
