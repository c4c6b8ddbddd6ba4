namespace SmartMovie
{
    public delegate bool ThreadProc();

    public interface IThreadManager : IPublicInterface
    {
        /// <summary>
        /// Register and UnRegister must be given the same delegate instance for the pair to match
        /// up.
        /// </summary>
        void Register(ThreadProc proc);
        void UnRegister(ThreadProc proc);
        /// <summary>
        /// Starts a thread that calls proc, sleeping sleepMilliseconds between calls, until proc
        /// returns false.
        /// </summary>
        void Create(ThreadProc proc, int sleepMilliseconds);
        void Shutdown();
    }
}
