/*
 * Init runs in a fixed order. The native allocators and the notification thread come up first. The
 * services are then created and published. Last, the command classes and snapshot factories are
 * registered with registries that Init looks up through PublicInterface. ShutDown closes the
 * documents and the external interface, then frees the remaining tracked disposables, then stops
 * the notification thread, and shuts the asset database down just before the base shutdown.
 */
using System;
using PelriTro;
using SmartMovie.Command;

namespace SmartMovie
{
    /// <summary>
    /// Plug-in registration of the engine layer: it starts the allocators and the notification
    /// thread, publishes the engine services, registers the sequence edit commands and the
    /// snapshot interfaces, and on ShutDown closes the documents and frees what is left.
    /// </summary>
    internal class EngineRegistration : ExtenderRegistration
    {
        /// <summary>
        /// No dependencies are listed. The publish array names the interfaces Init makes available
        /// to other registrations.
        /// </summary>
        private static string[] dependon = new string[] { };
        private static string[] publish = new string[] { "IDocumentManager", "IPlayerController", "IExporterController", "IMTimeFactory",
            "IAssetDb", "IAssetDbQuery", "IImportManager", "IThumbnailLoader", "IDbAssetSupport" };

        public override Error GetDependencies(out string[] depending, out string[] publishing)
        {
            depending = dependon;
            publishing = publish;
            return Error.NoError;
        }

        public override Error Init()
        {
            // The allocators and the notification thread are started before any service below is
            // created or published.
            Module1.InitObjectAllocator();
            Module1.InitRtoAllocator();
            Module1.InitNgoAllocator();
            Module1.InitRtiAllocator();
            NotificationManager.InitializeNotify();

            CMTimeFactory.Register();
            PublicInterface.Publish<IDocumentManager>(DocumentManager.Instance());
            PublicInterface.Publish<IPlayerController>(new CPlayerController());
            PublicInterface.Publish<IExporterController>(new CExporterController());
            // One asset database is started and then published under both IAssetDb and
            // IAssetDbQuery, so both names reach the same object. ShutDown finds it again through
            // IAssetDb.
            FileCenterAssetDb assetDb = new FileCenterAssetDb();
            assetDb.StartUp();
            PublicInterface.Publish<IAssetDb>(assetDb);
            PublicInterface.Publish<IAssetDbQuery>(assetDb);
            PublicInterface.Publish<IImportManager>(new ImportManager());
            PublicInterface.Publish<IThumbnailLoader>(new ThumbnailLoader());
            PublicInterface.Publish<IDbAssetSupport>(new DbAssetSupport());

            // Command classes are registered by type, so CreateCommand<T> on the registry can
            // later build them, as CommandEnabledModel and NewSmartMovieSequenceDocument do.
            ICommandRegistry registry = PublicInterface.Get<ICommandRegistry>();
            foreach (Type command in new Type[] { typeof(SequenceInsertCommand), typeof(SequenceDeleteCommand), typeof(SequenceAdjustCommand),
                typeof(SequenceClipSelectCommand), typeof(SequenceClipSelectionClearCommand), typeof(SequenceMoveSelectedCommand),
                typeof(SequenceSetAspectRatioCommand), typeof(SequenceModifyMovieSettingsCommand) })
            {
                registry.RegisterCommandClass(command);
            }

            // Each snapshot interface gets a factory tied to one native wrapper. For example, a
            // master answers ISequence only if its object is an rtiNGSequence, and ITrack only if
            // it is an rtiTrack.
            CObjectSnapshot.RegisterIObjectSnapshotImplementation<ISequence>(Factory<rtiNGSequence>(master => new CISequence(master)));
            CObjectSnapshot.RegisterIObjectSnapshotImplementation<ITrack>(Factory<rtiTrack>(master => new CITrack(master)));
            CObjectSnapshot.RegisterIObjectSnapshotImplementation<IClip>(Factory<rtiRawClip>(master => new CIClip(master)));
            CObjectSnapshot.RegisterIObjectSnapshotImplementation<IMediaExtern>(Factory<rtiExternalMedia>(master => new CIMediaExtern(master)));
            return Error.NoError;
        }

        public override Error PostInit()
        {
            return Error.NoError;
        }

        public override Error ShutDown()
        {
            DocumentManager.Shutdown();
            CExternalInterface.Shutdown();
            DisposableInstanceTracker.DisposeAll();
            NotificationManager.ShutdownNotify();
            PublicInterface.Get<IAssetDb>().ShutDown();
            return base.ShutDown();
        }

        /// <summary>
        /// A snapshot factory: the master object supports the interface when it has the native
        /// interface the wrapper binds.
        /// </summary>
        private static DelegateByKeyInvoker<Type, CFactoryArgs>.TypedArgsDelegate Factory<TWrapper>(Func<CObjectSnapshot, IObjectSnapshot> create) where TWrapper : IRTObjectWrapper
        {
            // With TestOnly set, the factory only reports whether the master fits. Otherwise it
            // builds the wrapper when the master fits. A master without the native interface
            // leaves TestResult false and Instance untouched.
            return args =>
            {
                args.TestResult = args.Master.MasterObject().As<TWrapper>(true) != null;
                if (args.TestResult && !args.TestOnly)
                {
                    args.Instance = create(args.Master);
                }
            };
        }
    }
}
