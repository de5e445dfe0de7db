namespace FRInterop {
    /// <summary>
    /// A service that is set up once before use and torn down when no longer needed.
    /// </summary>
    public interface IService {
        void InitializeService();

        void UnloadService();
    }
}
