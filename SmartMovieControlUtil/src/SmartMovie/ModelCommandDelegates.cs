namespace SmartMovie
{
    /// <summary>
    /// Determines whether a command can execute in its current state.
    /// </summary>
    public delegate bool ModelCommandCanExecute(object Parameter);

    /// <summary>
    /// Called when a command is invoked.
    /// </summary>
    public delegate void ModelCommandExecute(object Parameter);
}
