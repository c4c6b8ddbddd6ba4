namespace SmartMovie
{
    /// <summary>
    /// Plug-in registration of the preview: its view and its model, which the editor creates.
    /// </summary>
    internal class PreviewRegistration : ExtenderRegistration
    {
        private static string[] dependon = new string[] { };
        private static string[] publish = new string[] { "IPreviewModel" };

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
            ModelViewManager.RegisterView(new PreviewViewFactory());

            //  register the Model
            ClassTypeImplementingInterface.Publish<IPreviewModel>(typeof(PreviewModel));
            return ExtenderRegistration.Error.NoError;
        }

        public override Error PostInit()
        {
            return Error.NoError;
        }

        #endregion
    }
}
