/*
 * Holds the edited model and its view, and shows that view in a WPF window. EditModel may come
 * before or after Start: if before, Start places the view EditModel chose; if after, the window's
 * content is swapped at once. Closing the window shuts the model down and then raises CloseEvent.
 * A manual-reset event lets another thread block until SetWindowShown is called.
 */
using System;
using System.Threading;
using System.Windows;

namespace SmartMovie
{
    /// <summary>
    /// The desk-top shell: the main window, showing the view of the model it edits. The edited
    /// model is shut down when the window closes.
    /// </summary>
    public class Desktop : IDesktop
    {
        private IModel _model;
        private IView _view;
        private Window _window;
        private readonly ManualResetEvent _windowShown = new ManualResetEvent(false);

        public string Description { get { return "Desktop"; } }

        public event CloseEventHandler CloseEvent;

        public void EditModel(IModel model)
        {
            _model = model;
            // GetView may return null; the window then shows nothing and Initialize is skipped.
            _view = ModelViewManager.GetView(model, new MvViewHint());
            if (_view != null)
            {
                _view.Initialize(model.MVCInfo);
            }
            if (_window != null)
            {
                _window.Content = _view == null ? null : _view.UIElement;
            }
        }

        public void Start()
        {
            // Start makes this window the application's main window, so Application.Current must
            // exist when Start runs.
            _window = new Window();
            _window.Title = "Highlight Reel";
            _window.Width = 1280;
            _window.Height = 800;
            _window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            _window.Content = _view == null ? null : _view.UIElement;
            _window.Closed += OnWindowClosed;
            Application.Current.MainWindow = _window;
            _window.Show();
        }

        public void GenerateDocument()
        {
        }

        public void GenerateFaceGroupDocument(bool isSetFaceIDs)
        {
        }

        /// <summary>
        /// Start does not set the event, so the wait ends only when SetWindowShown is called.
        /// Because the event is manual-reset, every later wait returns at once.
        /// </summary>
        public void WaitForWindowShown()
        {
            _windowShown.WaitOne();
        }

        public void SetWindowShown()
        {
            _windowShown.Set();
        }

        private void OnWindowClosed(object sender, EventArgs e)
        {
            // The model is shut down before CloseEvent listeners run, so they see a model that is
            // already shut down.
            if (_model != null)
            {
                _model.Shutdown();
            }
            CloseEvent?.Invoke(this, e);
        }
    }

    /// <summary>
    /// Publishes the desk-top, which the editor's registration waits for.
    /// </summary>
    internal class DesktopRegistration : ExtenderRegistration
    {
        private static string[] dependon = new string[] { };
        private static string[] publish = new string[] { "IDesktop" };

        public override Error GetDependencies(out string[] depending, out string[] publishing)
        {
            depending = dependon;
            publishing = publish;
            return Error.NoError;
        }

        public override Error Init()
        {
            PublicInterface.Publish<IDesktop>(new Desktop());
            return Error.NoError;
        }

        public override Error PostInit()
        {
            return Error.NoError;
        }
    }
}
