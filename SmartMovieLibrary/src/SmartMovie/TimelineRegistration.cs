/*
 * Plugs the timeline into the extender system. It declares no dependencies and lists three
 * published interface names. In Init it registers the timeline view factory, publishes
 * TimelineModel as the type for ITimelineModel, and publishes a clip control register that already
 * holds the basic factory. It then merges the timeline resources and registers BasicClipControl's
 * thread. ShutDown undoes the cursor and thread setup before the base shutdown runs.
 */
using System;
using System.Windows;

namespace SmartMovie
{
    internal class TimelineRegistration : ExtenderRegistration
    {
        /// <summary>
        /// Both arrays are static and GetDependencies returns these same instances, so every caller
        /// shares them.
        /// </summary>
        private static string[] dependon = new string[] { };
        private static string[] publish = new string[] { "ITimelineModel", "IClipControlRegister", "IThreadManager" };

        public override ExtenderRegistration.Error GetDependencies(out string[] depending, out string[] publishing)
        {
            depending = dependon;
            publishing = publish;
            return ExtenderRegistration.Error.NoError;
        }

        #region Module Plug-in Support

        public override ExtenderRegistration.Error Init()
        {
            //  register the view
            ModelViewManager.RegisterView(new TimelineViewFactory());

            //  register the Model
            ClassTypeImplementingInterface.Publish<ITimelineModel>(typeof(TimelineModel));

            // The register is filled before it is published, so consumers find the basic factory
            // from the first lookup.
            ClipControlRegister register = new ClipControlRegister();
            register.Register(new BasicClipControlFactory());
            PublicInterface.Publish<IClipControlRegister>(register);
            // BasicClipControl's static constructor, run by RegisterThread, looks up these brushes.
            Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("/SmartMovieLibrary;component/src/SmartMovie/TimelineResources.xaml", UriKind.Relative) });
            BasicClipControl.RegisterThread();
            return ExtenderRegistration.Error.NoError;
        }

        public override Error PostInit()
        {
            return Error.NoError;
        }

        public override Error ShutDown()
        {
            CursorHelper.ShutDown();
            // Pairs with the RegisterThread call in Init.
            BasicClipControl.UnRegisterThread();
            return base.ShutDown();
        }

        #endregion
    }
   
}
