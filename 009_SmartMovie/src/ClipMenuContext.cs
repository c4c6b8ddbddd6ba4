namespace SmartMovie
{
    /// <summary>
    /// Interaction logic for ClipMenuContext.xaml
    /// </summary>
    public partial class ClipMenuContext
    {
        /// <summary>
        /// Builds the context menu declared in XAML, whose only entry is DeleteMenuItem.
        /// </summary>
        public ClipMenuContext()
        {
            InitializeComponent();

        }
    }
}
