namespace SmartMovie
{
    /// <summary>
    /// Interaction logic for ClipMenuContext.xaml
    /// </summary>
    public partial class ClipMenuContext
    {
        /// <summary>
        /// Builds the context menu declared in XAML: DeleteMenuItem and the delete-all entry.
        /// </summary>
        public ClipMenuContext()
        {
            InitializeComponent();

        }
    }
}
