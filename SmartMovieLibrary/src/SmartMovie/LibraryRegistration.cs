/*
 * Registers the library extension, which depends on IAssetDbQuery and publishes ILibraryModel.
 * Init publishes a thumbnail manager, merges the library's resource dictionary into the
 * application resources, publishes the LibraryModel type, registers the library and folder-editor
 * view factories, and starts the face selector thread. ShutDown stops the thumbnail manager and
 * the face selector thread and then defers to the base class.
 */
using System;
using System.Windows;

namespace SmartMovie
{
    class LibraryRegistration : ExtenderRegistration
    {
        static string[] dependon = { "IAssetDbQuery" };
        static string[] publish = { "ILibraryModel" };
        public override ExtenderRegistration.Error GetDependencies(out string[] depending, out string[] publishing)
        {
            depending = dependon;
            publishing = publish;
            return Error.NoError;
        }

        public override ExtenderRegistration.Error Init()
        {
            // The manager's constructor fetches IAssetDbQuery, subscribes to its change event and
            // starts its own thread, so the declared dependency must already be available.
            PublicInterface.Publish<ILibraryThumbnailManager>(new LibraryThumbnailManager());
            var dictionary = new ResourceDictionary { Source = new Uri("pack://application:,,,/SmartMovieLibrary;Component/Resources.xaml", UriKind.Absolute) };
            // This requires a running Application; once merged, the resources are available to
            // every window.
            Application.Current.Resources.MergedDictionaries.Add(dictionary);
            ClassTypeImplementingInterface.Publish<ILibraryModel>(typeof(LibraryModel));
            ModelViewManager.RegisterView(new SmartMovieLibraryViewFactory());
            ModelViewManager.RegisterView(new LibraryFolderEditorViewFactory());

            FaceSelectorItemControl.StartThread();
            return Error.NoError;
        }

        public override ExtenderRegistration.Error PostInit()
        {
            return Error.NoError;
        }

        public override ExtenderRegistration.Error ShutDown()
        {
            // If some other implementation was published under this interface, the cast gives null
            // and only the face selector is shut down.
            LibraryThumbnailManager thumbnailManager = PublicInterface.Get<ILibraryThumbnailManager>() as LibraryThumbnailManager;
            if(thumbnailManager != null)
            {
                thumbnailManager.ShutDown();
            }
            FaceSelectorItemControl.ShutDown();
            return base.ShutDown();
        }
    }
}
