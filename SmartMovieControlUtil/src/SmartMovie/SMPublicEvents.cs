/*
 * Delegates for a model shutting down, a view shutting down, and a nested model being added or
 * removed.
 */
namespace SmartMovie
{
    public delegate void ModelShuttingDownEventHandler(object sender, ModelShuttingDownEventArgs e);
    public delegate void ViewShuttingDownEventHandler();
    public delegate void NestedModelAddedEventHandler(IModel model);
    public delegate void NestedModelRemovedEventHandler(IModel model);
}
