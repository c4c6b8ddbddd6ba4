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
        /// Starts a thread running proc; nS is passed on to the thread manager unchanged.
        /// </summary>
        void Create(ThreadProc proc, int nS);
        void Shutdown();
    }
}
