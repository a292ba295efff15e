namespace Kies.Plugin.CrashBroker
{
    /// <summary>
    /// Gets each log's send progress as a percentage, then a finish notice.
    /// </summary>
    public interface IObserver
    {
        
        void update(int PercentOfSend, string LogPath);
        void updateObserversOfFinish();
    }
}
