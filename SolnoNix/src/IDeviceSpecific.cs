/*
 * Declares the native services that each platform supplies through DependencyService: sound and
 * background music, key input, crash reports, analytics events, store review and purchase logging.
 */
namespace SolnoNix
{
    public interface IDeviceSpecific
    {
        bool TestImplementation(string test);
        void PlaySoundMP3(string filename);
        void PlaySoundWAV(string filename);
        void PlaySoundBkgMP3(string filename);
        void PlaySoundBkgWAV(string filename);
        void StopBkg();
        bool KeyDown(string key);
        string GetCrashReport();
        void DeleteCrashReport();
        void TrackEvent(string data);
        void StoreReview();
        void OpenStoreReviewPage(string appId);
        void LogPurchase();
        void LogCustomEvent(int ev);
    }
}
