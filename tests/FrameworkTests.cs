/*
 * Tests the framework layer: ExtenderManager loading this assembly's registrations, the command
 * registry and sequence, the thread manager, models, selection, settings, video format presets and
 * zoom. Test parallelization is turned off for the assembly because tests share process-wide
 * state: the PublicInterface service table, the HIGHLIGHTREEL_DATA variable and the static
 * InitOrder list. A module initializer points HIGHLIGHTREEL_DATA at a fresh temp folder before any
 * test runs. WithManager republishes the registry and thread manager it replaced, so engine-based
 * tests in other classes keep the ones their engine published. The registration classes write to
 * InitOrder to show init order, retry and shutdown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using SmartMovie;
using SmartMovie.Command;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// C# recognizes module initializers through an attribute with this full name. Declaring it
    /// here lets TestData.UseTemporaryFolder run where the framework doesn't supply the attribute.
    /// </summary>
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace SmartMovie.Tests
{
    /// <summary>
    /// Registrations in this assembly (SmartMovieTests.dll matches SmartMovie*.dll) for the
    /// ExtenderManager test: Later depends on what Early publishes; Retry answers Ignored once.
    /// Shared is an abstract base of the kind a plug-in keeps beside its registrations.
    /// </summary>
    public abstract class SharedRegistration : ExtenderRegistration
    {
        public override Error PostInit()
        {
            return Error.NoError;
        }
    }

    public class EarlyRegistration : ExtenderRegistration
    {
        public override Error GetDependencies(out string[] depending, out string[] publishing)
        {
            depending = new string[0];
            // Publishes "IEarly", which LaterRegistration lists as a dependency.
            publishing = new[] { "IEarly" };
            return Error.NoError;
        }

        public override Error Init()
        {
            FrameworkTests.InitOrder.Add("Early");
            return Error.NoError;
        }

        public override Error PostInit()
        {
            return Error.NoError;
        }
    }

    public class LaterRegistration : ExtenderRegistration
    {
        public override Error GetDependencies(out string[] depending, out string[] publishing)
        {
            depending = new[] { "IEarly" };
            publishing = new string[0];
            return Error.NoError;
        }

        public override Error Init()
        {
            FrameworkTests.InitOrder.Add("Later");
            return Error.NoError;
        }

        public override Error PostInit()
        {
            return Error.NoError;
        }

        public override Error ShutDown()
        {
            FrameworkTests.InitOrder.Add("Later down");
            // Records the shutdown, then defers to the base ShutDown.
            return base.ShutDown();
        }
    }

    public class RetryRegistration : ExtenderRegistration
    {
        public override Error GetDependencies(out string[] depending, out string[] publishing)
        {
            // Null arrays stand in for no dependencies. The test still expects Initialize to
            // return Ok.
            depending = null;
            publishing = null;
            return Error.NoError;
        }

        public override Error Init()
        {
            FrameworkTests.InitOrder.Add("Retry");
            // The first call counts one "Retry" and returns Ignored. The second counts two and
            // returns NoError, so exactly two entries are expected.
            return FrameworkTests.InitOrder.FindAll(s => s == "Retry").Count == 1 ? Error.Ignored : Error.NoError;
        }

        public override Error PostInit()
        {
            return Error.NoError;
        }
    }

    public class CountCommand : ICommand
    {
        /// <summary>
        /// Allowed drives CanDo, and DoneCount counts Do calls. Together they show whether the
        /// sequence ran, skipped or refused the command.
        /// </summary>
        public bool Allowed = true;
        public int DoneCount;
        public string Name { get { return "Count"; } }
        public string Description { get { return "Count"; } }
        public bool SubCommand { get; set; }
        public bool Simulate { get; set; }
        public bool CanDo() { return Allowed; }
        public void Do() { DoneCount++; }
    }

    public class TestModel : Model
    {
    }

    internal static class TestData
    {
        /// <summary>
        /// The media database of every test run lives in a temporary folder.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void UseTemporaryFolder()
        {
            // Runs once when the assembly loads, before any test, so no test writes to a real data
            // folder.
            Environment.SetEnvironmentVariable("HIGHLIGHTREEL_DATA", Path.Combine(Path.GetTempPath(), "hr-test-" + Guid.NewGuid().ToString("N")));
        }
    }

    public class FrameworkTests
    {
        /// <summary>
        /// Static and shared. Only the extender test clears it, so its entries can carry over from
        /// earlier loads.
        /// </summary>
        internal static List<string> InitOrder = new List<string>();

        /// <summary>
        /// Runs the test on an ExtenderManager over this assembly's registrations, and then puts
        /// back the services it replaced, so the engine that other tests started keeps its own.
        /// </summary>
        private static void WithManager(Action<ExtenderManager> test)
        {
            // The current services are saved before Initialize republishes replacements from this
            // assembly's registrations.
            ICommandRegistry registry = PublicInterface.Get<ICommandRegistry>();
            IThreadManager threads = PublicInterface.Get<IThreadManager>();
            ExtenderManager manager = new ExtenderManager();
            manager.Folder = Path.GetDirectoryName(typeof(FrameworkTests).Assembly.Location);
            // Folder and Pattern limit loading to this test assembly.
            manager.Pattern = "SmartMovieTests.dll";
            Assert.Equal(ExtenderManager.Result.Ok, manager.Initialize(false));
            try
            {
                test(manager);
            }
            finally
            {
                // Shutdown runs even when the test fails, then the saved services are published
                // again.
                manager.Shutdown();
                PublicInterface.Publish(registry);
                PublicInterface.Publish(threads);
            }
        }

        [Fact]
        public void ExtenderManagerInitsInDependencyOrderAndRetriesIgnored()
        {
            InitOrder.Clear();
            WithManager(manager =>
            {
                Assert.True(InitOrder.IndexOf("Early") < InitOrder.IndexOf("Later"));
                Assert.Equal(2, InitOrder.FindAll(s => s == "Retry").Count);
            });
            // Checked after WithManager returns, so shutdown ran after every init.
            Assert.Equal("Later down", InitOrder[InitOrder.Count - 1]);
        }

        [Fact]
        public void CommandSequenceRunsRegisteredCommands()
        {
            WithManager(manager =>
            {
                ICommandRegistry registry = PublicInterface.Get<ICommandRegistry>();
                Assert.True(registry.RegisterCommandClass(typeof(CountCommand)));
                // Registering the same type twice is refused.
                Assert.False(registry.RegisterCommandClass(typeof(CountCommand)));
                CountCommand command = registry.CreateCommand<CountCommand>();
                ICommandSequence sequence = ClassTypeImplementingInterface.CreateInstance<ICommandSequence>();

                Assert.True(sequence.Execute(command));
                command.Simulate = true;
                // A simulated run reports success without calling Do, so DoneCount stays 1. Then a
                // disallowed run is refused.
                Assert.True(sequence.Execute(command));
                Assert.Equal(1, command.DoneCount);
                command.Simulate = false;
                command.Allowed = false;
                Assert.False(sequence.Execute(command));

                command.Allowed = true;
                object called = null;
                IAsyncResult result = sequence.ExecuteAsync(command, r => called = r.AsyncState, "state");
                Assert.True(result.AsyncWaitHandle.WaitOne(5000));
                // The wait handle can be set before the callback runs, so the test spins until the
                // state arrives.
                SpinWait.SpinUntil(() => called != null, 5000);
                Assert.Equal("state", called);
                Assert.Equal(2, command.DoneCount);
            });
        }

        [Fact]
        public void ThreadManagerRunsRegisteredProc()
        {
            WithManager(manager =>
            {
                IThreadManager threads = PublicInterface.Get<IThreadManager>();
                int calls = 0;
                ThreadProc proc = () => { Interlocked.Increment(ref calls); return true; };
                threads.Register(proc);
                // More than one call shows the registered proc runs repeatedly, not once.
                Assert.True(SpinWait.SpinUntil(() => calls > 1, 5000));
                threads.UnRegister(proc);

                int created = 0;
                // The increment returns 1, 2, then 3, so the proc answers true, true, false.
                // created reaching 3 shows it was called until it returned false.
                threads.Create(() => Interlocked.Increment(ref created) < 3, 1);
                Assert.True(SpinWait.SpinUntil(() => created == 3, 5000));
            });
        }

        [Fact]
        public void ModelNestingAndShutdown()
        {
            TestModel root = new TestModel();
            TestModel child = new TestModel();
            List<IModel> added = new List<IModel>();
            root.NestedModelAdded += m => added.Add(m);
            root.AddNestedModel(child);
            Assert.Same(root, child.ParentModel);
            Assert.Same(child, added[0]);
            Assert.Same(child, root.FindModel(typeof(TestModel), false));
            Assert.Same(root, child.FindRootModel());
            // A model that already has a parent can't be nested again.
            Assert.Throws<Exception>(() => new TestModel().AddNestedModel(child));

            List<object> down = new List<object>();
            child.ShuttingDown += (s, e) => down.Add(s);
            root.ShuttingDown += (s, e) => down.Add(s);
            Assert.True(root.Shutdown());
            // The child is shut down before its parent, and both are detached afterwards.
            Assert.Equal(new object[] { child, root }, down);
            Assert.False(root.HasNestedModels);
            Assert.Null(child.ParentModel);
        }

        [Fact]
        public void SelectionTellsWhenTheCurrentItemStopsBeingActive()
        {
            SelectionModel<string> selection = new SelectionModel<string>();
            selection.SetCurrentItemActivate("a");
            List<string> changed = new List<string>();
            selection.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            // Moving away from the activated item "a" clears IsCurrentItemActive and raises
            // PropertyChanged for it.
            selection.CurrentItem = "b";
            Assert.False(selection.IsCurrentItemActive);
            Assert.Contains("IsCurrentItemActive", changed);
        }

        [Fact]
        public void SettingsReadBackInBothScopes()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Settings settings = new Settings(Path.Combine(folder, "user.xml"), Path.Combine(folder, "all.xml"));
            settings.WriteSettingInt("Library", "GroupBy", 2);
            // true stores the value for all users. false with "Module" stores a separate user
            // value under that name.
            settings.WriteSettingString("Library", "Name", "all users", true);
            settings.WriteSettingString("Library", "Name", "user", false, "Module");
            settings.WriteSettingDouble("Library", "Ratio", 1.5, true);

            Assert.Equal(2, settings.ReadSettingInt("Library", "GroupBy", 0));
            Assert.Equal("all users", settings.ReadSettingString("Library", "Name", null));
            Assert.Equal("user", settings.ReadSettingString("Library", "Name", null, "Module"));
            Assert.Equal(1.5, settings.ReadSettingDouble("Library", "Ratio", 0));
            // "Name" holds text, so reading it as an int falls back to the default 7.
            Assert.Equal(7, settings.ReadSettingInt("Library", "Name", 7));
            Assert.True(settings.IsModified);
            Assert.Throws<ArgumentException>(() => settings.WriteSettingString("Library", "Name", string.Empty));

            List<NotifyDictionaryChangedAction> changes = new List<NotifyDictionaryChangedAction>();
            settings.SettingsChanged += (sender, e) => changes.Add(e.Action);
            settings.WriteSettingInt("Library", "GroupBy", 3);
            // Overwriting an existing key raises exactly one Replace.
            Assert.Equal(NotifyDictionaryChangedAction.Replace, Assert.Single(changes));
            Assert.Equal(3, settings.ReadSettingInt("Library", "GroupBy", 0));
        }

        [Fact]
        public void VideoFormatPresetsLookupAndAspect()
        {
            CMTimeFactory.Register();
            VideoFormatPresets.FillVideoFormatPresetList(OutStandard.PAL);
            VideoFormatPresets.Preset pal = VideoFormatPresets.Presets.Find(p => p.Name == "VideoFormatPreset.PALStandard43");
            // Field for field the PAL 4:3 preset, plus a Bitrate, which doesn't stop the name
            // lookup from matching.
            VideoFormat copy = new VideoFormat { PixelX = 720, PixelY = 576, PixelAspect = VideoFormatPresets.PR_PAL, FrameLength = VideoFormatPresets.Speed_25, InterlacedType = InterlacedType.OddLinesOnOddFields, Bitrate = 1000 };
            Assert.Equal(pal.Name, VideoFormatPresets.GetPresetName(copy));
            Assert.False(VideoFormatPresets.IsHighDefinition(copy));
            Assert.Equal(VideoFormatPresets.STANDARD_ASPECT_RATIO, VideoFormatPresets.GetAspectRatio(copy));

            copy.PixelAspect = VideoFormatPresets.PR_W_PAL;
            Assert.Equal(VideoFormatPresets.WIDESCREEN_ASPECT_RATIO, VideoFormatPresets.GetAspectRatio(copy));
            // A 1080×1920 frame with square pixels is portrait, so it gets the inverted widescreen
            // ratio and no preset name.
            copy.PixelX = 1080;
            copy.PixelY = 1920;
            copy.PixelAspect = 1;
            Assert.Equal(VideoFormatPresets.INVERT_WIDESCREEN_ASPECT_RATIO, VideoFormatPresets.GetAspectRatio(copy));
            Assert.Equal("VideoFormatPreset.Custom", VideoFormatPresets.GetPresetName(copy));
            // With PixelAspect null, the ratio is expected to be widescreen.
            copy.PixelAspect = null;
            Assert.Equal(VideoFormatPresets.WIDESCREEN_ASPECT_RATIO, VideoFormatPresets.GetAspectRatio(copy));

            VideoFormat hd = new VideoFormat { PixelX = 1920, PixelY = 1080, PixelAspect = 1, FrameLength = VideoFormatPresets.Speed_25, InterlacedType = InterlacedType.Progressive };
            Assert.True(VideoFormatPresets.IsHighDefinition(hd));
            Assert.False(VideoFormatPresets.IsUltraHighDefinition(hd));
        }

        [Fact]
        public void ZoomKeepsTheRightEdgeAtTheAnchor()
        {
            ZoomCalculator zoom = new ZoomCalculator(0, 100);
            // With a view from 30 spanning 20, the right edge is 50. Doubling the span to 40 while
            // keeping that edge at 50 gives start 10.
            zoom.PrepareZoom(30, 20, 50);
            Assert.True(zoom.ZoomByFactor(2, out double start, out double span));
            Assert.Equal(10, start);
            Assert.Equal(40, span);
        }
    }
}
