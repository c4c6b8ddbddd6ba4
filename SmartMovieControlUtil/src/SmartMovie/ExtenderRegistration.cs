namespace SmartMovie
{
    /// <summary>
    /// Base of every plug-in registration that ExtenderManager finds in a loaded assembly. The
    /// dependencies and published names it gives decide the order of Init.
    /// </summary>
    public abstract class ExtenderRegistration
    {
        public enum Error
        {
            NoError,
            Failed,
            /// <summary>
            /// The Init was not done now and is to be retried on a later pass.
            /// </summary>
            Ignored
        }

        public abstract Error GetDependencies(out string[] depending, out string[] publishing);
        public abstract Error Init();
        public abstract Error PostInit();

        public virtual Error ShutDown()
        {
            return Error.NoError;
        }
    }
}
