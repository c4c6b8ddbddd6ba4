/*
 * Registers the smart movie editor as an extender that depends on four named interfaces and
 * publishes none. Init registers the editor's view factory, creates and initializes a
 * SmartMovieEditor, and hands it to the desktop to edit. PostInit does nothing and ShutDown defers
 * to the base class.
 */
namespace SmartMovie
{
    class SmartMovieEditorRegistration : ExtenderRegistration
    {
        /// <summary>
        /// GetDependencies returns these names, and Init fetches IDesktop through
        /// PublicInterface.Get.
        /// </summary>
        static string[] dependon = new string[] {"IDesktop", 
                                                    "ILibraryModel",
                                                    "ITimelineModel",
                                                    "IPreviewModel",
        };
        static string[] publish = new string[] { };

        public override Error GetDependencies(out string[] depending, out string[] publishing)
        {
            depending = dependon;
            publishing = publish;
            return Error.NoError;
        }

        public override Error Init()
        {
            // The view factory is registered before the editor model is created and passed to the
            // desktop.
            ModelViewManager.RegisterView(new SmartMovieEditorViewFactory());
            IDesktop desktop = PublicInterface.Get<IDesktop>();

            SmartMovieEditor movieEditor = new SmartMovieEditor();
            // The editor is initialized before EditModel receives it.
            movieEditor.Initialize(new MVCInfo());
            desktop.EditModel(movieEditor);

            return Error.NoError;
        }

        public override Error PostInit()
        {
            return Error.NoError;
        }

        public override Error ShutDown()
        {
            return base.ShutDown();
        }
    }
}
