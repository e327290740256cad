/*
 * Plays sound assets, reads and deletes a saved crash log, and passes analytics calls on to static
 * events, as the Android side of the shared IDeviceSpecific service registered with the
 * Xamarin.Forms DependencyService. Four MediaPlayer slots hold effects and background music, each
 * in a WAV and an MP3 form. Each play call releases that slot's previous player and builds a new
 * one. It wires Prepared to start playback and Error and Completion to release the player, then
 * prepares it asynchronously. Each slot has a flag that records whether its player has already
 * been released. The crash log is the Fatal.log file that MainActivity writes when an exception
 * goes unhandled.
 */
using System;
using SolnoNix.Droid;
using Android.App;
using System.IO;
using Xamarin.Forms;
    
[assembly: Dependency(typeof(SolnoNix.Droid.DeviceSpecificClass))]
namespace SolnoNix.Droid
{
    /// <summary>
    /// Resolved through the DependencyService, so the shared code calls one instance, and that
    /// instance owns the four players.
    /// </summary>
    public class DeviceSpecificClass: IDeviceSpecific
    {
        /// <summary>
        /// One player per slot, replaced by each call to its play method. Keeping effects and
        /// background in separate slots lets an effect sound over the music without stopping it.
        /// </summary>
        Android.Media.MediaPlayer m_PlayerBkg = new Android.Media.MediaPlayer();
        Android.Media.MediaPlayer m_PlayerBkg_MP3 = new Android.Media.MediaPlayer();
        Android.Media.MediaPlayer m_PlayerSFX = new Android.Media.MediaPlayer();
        Android.Media.MediaPlayer m_PlayerSFX_MP3 = new Android.Media.MediaPlayer();

        /// <summary>
        /// Each flag is true once its slot's player is treated as released, which keeps Stop and
        /// Release off that player. It goes back to false as soon as a new player is built.
        /// </summary>
        bool m_IsDisposedSFX = false;
        bool m_IsDisposedSFX_MP3 = false;

        bool m_IsDisposedBkg = false;
        bool m_IsDisposedBkg_MP3 = false;

	/// <summary>
	/// Returns true whatever test holds.
	/// </summary>
	public bool TestImplementation(string test)
	{
	    return true;
	}

        /// <summary>
        /// Does nothing on Android.
        /// </summary>
        public void StoreReview()
        {
        }

        /// <summary>
        /// Does nothing on Android, and appId is not used.
        /// </summary>
        public void OpenStoreReviewPage(string appId)
        {
        }

        /// <summary>
        /// Key state is not tracked on Android, so this always returns false.
        /// </summary>
        public bool KeyDown(string key)
        {
            return false;
        }

        /// <summary>
        /// Plays the effect from the asset "Sounds/&lt;name&gt;.mp3", so "click" loads
        /// "Sounds/click.mp3". A new call cuts off any MP3 effect still playing, because the slot
        /// holds one player.
        /// </summary>
        public void PlaySoundMP3(string name)
        {
            try
            {
                // Tears down the previous player first. If Stop or Release throws, the catch skips
                // the flag update, but the next step replaces the player anyway.
                if (m_PlayerSFX_MP3 != null)
                {
                    try
                    {
                        if (m_IsDisposedSFX_MP3 == false)
                        {
                            m_PlayerSFX_MP3.Stop();
                            m_PlayerSFX_MP3.Release();
                        }
                        m_IsDisposedSFX_MP3 = true;
                    }
                    catch
                    {
                    }
                }
                // A released MediaPlayer can't be used again, so every call builds a fresh one.
                m_PlayerSFX_MP3 = new Android.Media.MediaPlayer();
                m_IsDisposedSFX_MP3 = false;
                m_PlayerSFX_MP3.Error -= (s, e) =>
                {
                    try
                    {
                        m_PlayerSFX_MP3.Release();
                    }
                    catch
                    {
                    }
                };
                // The player frees its native resources after an error or after it finishes, but
                // the flag is left false, so the next call still calls Stop and Release on it, and
                // those calls throw and are caught. The background players set their flag there,
                // as StopBkg stops both in one try.
                m_PlayerSFX_MP3.Error += (s, e) =>
                {
                    try
                    {
                        m_PlayerSFX_MP3.Release();
                    }
                    catch
                    {
                    }
                };
                m_PlayerSFX_MP3.Completion -= (s, e) =>
                {
                    try
                    {
                        m_PlayerSFX_MP3.Release();
                    }
                    catch
                    {
                    }
                };
                m_PlayerSFX_MP3.Completion += (s, e) =>
                {
                    try
                    {
                        m_PlayerSFX_MP3.Release();
                    }
                    catch
                    {
                    }
                };
                // OpenFd needs the asset to exist and to be stored uncompressed in the APK.
                // Otherwise it throws, the outer catch swallows the error, and no sound plays.
                var afd = Android.App.Application.Context.Assets.OpenFd("Sounds/" + name + ".mp3");

                m_PlayerSFX_MP3.Prepared -= (s, e) =>
                {
                    try
                    {
                        m_PlayerSFX_MP3.Start();
                    }
                    catch
                    {
                    }
                };

                // Playback starts here and not after PrepareAsync, because preparation finishes
                // later on its own. The handler is added before PrepareAsync so it is already in
                // place when Prepared fires.
                m_PlayerSFX_MP3.Prepared += (s, e) =>
                {
                    try
                    {
                        m_PlayerSFX_MP3.Start();
                    }
                    catch
                    {
                    }
                };
                // The asset sits inside the APK, so the player is given the shared descriptor with
                // the asset's offset and length rather than a file path. MediaPlayer allows the
                // caller to close the descriptor once SetDataSource returns.
                m_PlayerSFX_MP3.SetDataSource(afd.FileDescriptor, afd.StartOffset, afd.Length);
                afd.Close();
                // Returns at once. Every failure in this method is swallowed, so a missing or
                // broken sound is silent.
                m_PlayerSFX_MP3.PrepareAsync();
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Plays background music from "Sounds/&lt;name&gt;.mp3" in its own slot. Looping is never
        /// set, so the track plays once and is then released in the Completion handler.
        /// </summary>
        public void PlaySoundBkgMP3(string name)
        {
            try
            {
                if (m_PlayerBkg_MP3 != null)
                {
                    try
                    {
                        if (m_IsDisposedBkg_MP3 == false)
                        {
                            m_PlayerBkg_MP3.Stop();
                            m_PlayerBkg_MP3.Release();
                        }
                        m_IsDisposedBkg_MP3 = true;
                    }
                    catch
                    {
                    }
                }
                m_PlayerBkg_MP3 = new Android.Media.MediaPlayer();
                m_IsDisposedBkg_MP3 = false;
                m_PlayerBkg_MP3.Error -= (s, e) =>
                {
                    try
                    {
                        m_PlayerBkg_MP3.Release();
                    }
                    catch
                    {
                    }
                };
                // The flag is set only after Release returns. If Release throws, the flag stays
                // false.
                m_PlayerBkg_MP3.Error += (s, e) =>
                {
                    try
                    {
                        m_PlayerBkg_MP3.Release();
                        m_IsDisposedBkg_MP3 = true;
                    }
                    catch
                    {
                    }
                };
                m_PlayerBkg_MP3.Completion -= (s, e) =>
                {
                    try
                    {
                        m_PlayerBkg_MP3.Release();
                    }
                    catch
                    {
                    }
                };
                // Marking the slot released here lets StopBkg and the next call to this method
                // skip Stop and Release on a player that has finished.
                m_PlayerBkg_MP3.Completion += (s, e) =>
                {
                    try
                    {
                        m_PlayerBkg_MP3.Release();
                        m_IsDisposedBkg_MP3 = true;
                    }
                    catch
                    {
                    }
                };
                // A missing asset throws here, leaving the new player unprepared while its flag
                // stays false.
                var afd = Android.App.Application.Context.Assets.OpenFd("Sounds/" + name + ".mp3");
                m_PlayerBkg_MP3.Prepared -= (s, e) =>
                {
                    try
                    {
                        m_PlayerBkg_MP3.Start();
                    }
                    catch
                    {
                    }
                };

                m_PlayerBkg_MP3.Prepared += (s, e) =>
                {
                    try
                    {
                        m_PlayerBkg_MP3.Start();
                    }
                    catch
                    {
                    }
                };
                // Same asset-descriptor pattern as the MP3 effect: offset and length come from the
                // asset, and the descriptor is closed right after.
                m_PlayerBkg_MP3.SetDataSource(afd.FileDescriptor, afd.StartOffset, afd.Length);
                afd.Close();
                m_PlayerBkg_MP3.PrepareAsync();
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Plays an effect from "Sounds/&lt;name&gt;.wav". This slot is separate from the MP3
        /// effect slot, so a WAV effect and an MP3 effect can play at the same time.
        /// </summary>
        public void PlaySoundWAV(string name)
        {
            try
            {
                if (m_PlayerSFX != null)
                {
                    try
                    {
                        // A second WAV effect requested before the first ends stops the first one
                        // here.
                        if (m_IsDisposedSFX == false) {
                            m_PlayerSFX.Stop();
                            m_PlayerSFX.Release();
                        }
                        m_IsDisposedSFX = true;
                    }
                    catch
                    {
                    }
                }
                m_PlayerSFX = new Android.Media.MediaPlayer();
                m_IsDisposedSFX = false;
                m_PlayerSFX.Error -= (s, e) =>
                {
                    try
                    {
                        m_PlayerSFX.Release();
                    }
                    catch
                    {
                    }
                };
                // Unlike the background handlers, this one does not set m_IsDisposedSFX, so the
                // flag stays false after an error.
                m_PlayerSFX.Error += (s, e) =>
                {
                    try
                    {
                        m_PlayerSFX.Release();
                    }
                    catch
                    {
                    }
                };
                m_PlayerSFX.Completion -= (s, e) =>
                {
                    try
                    {
                        m_PlayerSFX.Release();
                    }
                    catch
                    {
                    }
                };
                m_PlayerSFX.Completion += (s, e) =>
                {
                    try
                    {
                        m_PlayerSFX.Release();
                    }
                    catch
                    {
                    }
                };
                // Any failure from here on is swallowed by the outer catch, like in the other play
                // methods.
                var afd = Android.App.Application.Context.Assets.OpenFd("Sounds/" + name + ".wav");
                m_PlayerSFX.Prepared -= (s, e) =>
                {
                    try
                    {
                        m_PlayerSFX.Start();
                    }
                    catch
                    {
                    }
                };

                m_PlayerSFX.Prepared += (s, e) =>
                {
                    try
                    {
                        m_PlayerSFX.Start();
                    }
                    catch
                    {
                    }
                };
                m_PlayerSFX.SetDataSource(afd.FileDescriptor, afd.StartOffset, afd.Length);
                afd.Close();
                m_PlayerSFX.PrepareAsync();
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Plays background music from "Sounds/&lt;name&gt;.wav", once, in the WAV background slot.
        /// It does not stop the MP3 background slot, so both can sound together unless StopBkg is
        /// called.
        /// </summary>
        public void PlaySoundBkgWAV(string name)
        {
            try
            {
                if (m_PlayerBkg != null)
                {
                    try
                    {
                        if (m_IsDisposedBkg == false) {
                            m_PlayerBkg.Stop();
                            m_PlayerBkg.Release();
                        }
                        m_IsDisposedBkg = true;
                    }
                    catch
                    {
                    }
                }
                m_PlayerBkg = new Android.Media.MediaPlayer();
                m_IsDisposedBkg = false;
                m_PlayerBkg.Error -= (s, e) =>
                {
                    try
                    {
                        m_PlayerBkg.Release();
                    }
                    catch
                    {
                    }
                };
                // Sets the flag after releasing, which the WAV effect slot does not do.
                m_PlayerBkg.Error += (s, e) =>
                {
                    try
                    {
                        m_PlayerBkg.Release();
                        m_IsDisposedBkg = true;
                    }
                    catch
                    {
                    }
                };
                m_PlayerBkg.Completion -= (s, e) =>
                {
                    try
                    {
                        m_PlayerBkg.Release();
                    }
                    catch
                    {
                    }
                };
                m_PlayerBkg.Completion += (s, e) =>
                {
                    try
                    {
                        m_PlayerBkg.Release();
                        m_IsDisposedBkg = true;
                    }
                    catch
                    {
                    }
                };
                // Same asset-loading step as the other slots, with the .wav extension.
                var afd = Android.App.Application.Context.Assets.OpenFd("Sounds/" + name + ".wav");
                m_PlayerBkg.Prepared -= (s, e) =>
                {
                    try
                    {
                        m_PlayerBkg.Start();
                    }
                    catch
                    {
                    }
                };

                m_PlayerBkg.Prepared += (s, e) =>
                {
                    try
                    {
                        m_PlayerBkg.Start();
                    }
                    catch
                    {
                    }
                };
                m_PlayerBkg.SetDataSource(afd.FileDescriptor, afd.StartOffset, afd.Length);
                afd.Close();
                m_PlayerBkg.PrepareAsync();
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Stops the music in both background slots and leaves the two effect slots alone.
        /// </summary>
        public void StopBkg()
        {
            try
            {
                if (m_PlayerBkg != null && m_IsDisposedBkg == false) {
                    m_PlayerBkg.Stop();
                    m_PlayerBkg.Release();
                }
                if (m_PlayerBkg_MP3 != null && m_IsDisposedBkg_MP3 == false) {
                    m_PlayerBkg_MP3.Stop();
                    m_PlayerBkg_MP3.Release();
                }
            }
            catch (System.Exception)
            {
            }
            finally
            {
                // Both flags are set in finally, whatever the try did. Later play calls and
                // StopBkg calls then skip Stop and Release on these players, and the next play
                // call builds a new player.
                m_IsDisposedBkg = true;
                m_IsDisposedBkg_MP3 = true;
            }
        }

        /// <summary>
        /// Reads Fatal.log from the personal folder, the file MainActivity.LogUnhandledException
        /// writes. It returns "" when there is no file, and the text prefixed with "Android: " when
        /// there is one. If reading fails, it returns a message with the exception text instead of
        /// throwing.
        /// </summary>
        public string GetCrashReport()
        {
            var report = "";
            try
            {
                var filePath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "Fatal.log");
                if (!File.Exists(filePath))
                    return report;
                report = "Android: " + File.ReadAllText(filePath);
            }
            catch (Exception ex)
            {
                report = "Android.Failed to handle error report: " + ex;
            }
            return report;
        }

        /// <summary>
        /// Removes the same Fatal.log so that GetCrashReport returns "" until the next unhandled
        /// exception. Any error is swallowed.
        /// </summary>
        public void DeleteCrashReport()
        {
            try
            {
                var filePath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "Fatal.log");
                if (!File.Exists(filePath))
                    return;
                File.Delete(filePath);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Does nothing on Android, and data is not used.
        /// </summary>
        public void TrackEvent(string data)
        {
        }

        /// <summary>
        /// Carries the integer code passed to LogCustomEvent. MainActivity acts on codes 1 and 2.
        /// </summary>
        public class LogCustomArgs : EventArgs
        {
            public int Ev { get; set; }
        }

        public delegate void CustomEventDelegate(object sender, LogCustomArgs e);
        /// <summary>
        /// The events are static so that this instance and MainActivity can reach each other with
        /// neither holding a reference. MainActivity subscribes in OnCreate.
        /// </summary>
        public static event EventHandler LogInApp;
        public static event CustomEventDelegate RealCustomEv;

        public void LogPurchase()
        {
            try
            {
                // Copied to a local before the null check, so an unsubscribe between the check and
                // the call can't leave a null delegate to invoke.
                var inApp = LogInApp;
                if (inApp != null)
                {
                    // The sender is null because the event is static. With no subscriber, nothing
                    // happens.
                    inApp(null, new EventArgs());
                }
            }
            catch
            {
            }
        }

        public void LogCustomEvent(int ev)
        {
            try
            {
                // Same local-copy pattern as LogPurchase. The code is passed through without any
                // check.
                var customEv = RealCustomEv;
                if (customEv != null)
                {
                    customEv(null, new LogCustomArgs { Ev = ev });
                }
            }
            catch
            {
            }
        }
    }
}
