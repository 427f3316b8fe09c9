// The object executive's selection commands (hide selection) before anything was ever selected.
using Xunit;

namespace TeltaZo.Platform.Tests
{
    public class ObjectSelectionTests
    {
        [Fact]
        public void HidingWithNothingEverSelectedHidesNothing()
        {
            new ObjectExecutive(null).HideSelection();
        }
    }
}
