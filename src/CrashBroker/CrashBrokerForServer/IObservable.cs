/*
 * Lets observers subscribe to a log sender's progress and finish notices.
 */
namespace Kies.Plugin.CrashBroker
{
    interface IObservable
    {
        void registerObserver(IObserver o);
        void removeObserver(IObserver o);
        void notifyObservers(int PercentOfSend, string LogPath);
        void notifyObserversOfFinish();
    }
}
