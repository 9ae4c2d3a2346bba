using System.IO;
using System.Linq;
using IveStart;
using UnityStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IVE.Tests
{
    /// <summary>The engine's state is global, as in Unity: each test opens its own stage in a fresh folder.</summary>
    public abstract class StageTest
    {
        protected static string NewFolder() => Path.Combine(Path.GetTempPath(), "ive-test-" + Path.GetRandomFileName());

        /// <summary>Opens a fresh working folder (made from example/) and loads SCENE.</summary>
        protected static void Start(string scene, int frames = 30)
        {
            Stage.Open(NewFolder());
            Assert.True(Scenes.Build(scene));
            Runtime.Frames(frames);
        }
    }

    public class Player : StageTest
    {
        [Fact]
        public void LoadsTheProjectThatTheSettingsName()
        {
            Start("ive");
            Assert.Equal(new[] { "Showroom", "Gallery" }, IVE_Main.manager.GetScenes().Select(s => s.id));
            Assert.Equal(new[] { "Front", "Side" }, IVE_Main.manager.GetScenes()[0].viewList.Select(v => v.id));
        }
    }
}
