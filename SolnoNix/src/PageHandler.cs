/*
 * Wraps Xamarin.Forms navigation on the shared MainPage in static helpers that push a page, pop
 * one, or return to the root, logging any exception instead of throwing it. ShowPage skips a page
 * whose type is already on top. HidePage waits for any pop still in progress, and outside testing
 * it refuses to pop while GameScreen is on top or the stack holds three pages. Each call reads
 * MainPage, so it must be set first, or the resulting error is only logged.
 */
using System;
using System.Threading.Tasks;
using SolnoNix.Classes;
using Xamarin.Forms;

namespace SolnoNix
{
    class PageHandler
    {
        public static string CurrentPage = "Unknown";
        public static Page MainPage = null;
        public static string PreviousPage = "None";
        /// <summary>
        /// Stack depth recorded after the last HidePage; a drop from three or more pages to two or
        /// fewer is logged.
        /// </summary>
        static int m_PrevCount = 0;
        /// <summary>
        /// True while HidePage awaits PopAsync, so an overlapping HidePage call waits instead of
        /// popping a second page.
        /// </summary>
        static bool m_IsPopping = false;

        public static async void ShowPage(Page p)
        {
            try
            {
                int count = MainPage.Navigation.NavigationStack.Count;
                // Types are compared, not instances, so a fresh page of the type already on top is
                // never stacked onto itself.
                if (MainPage.Navigation.NavigationStack[count - 1].GetType() == p.GetType())
                {
                    return;
                }

                NavigationPage.SetHasBackButton(p, false);
                NavigationPage.SetHasNavigationBar(p, false);
                p.BackgroundColor = Color.Black;
                try
                {
                    CurrentPage = p.Title;
                }
                catch
                {

                }
                await MainPage.Navigation.PushAsync(p, Globals.PageAnimationsEnabled);
            }
            catch (Exception ex)
            {
                Globals.Log("ShowPage() ex: " + ex);
            }
        }

        public static async void HidePage(string previous)
        {
            try
            {
                // Loops so the stack is checked again after each wait, since another call may have
                // popped in the meantime.
                while (true)
                {
                    int count = MainPage.Navigation.NavigationStack.Count;
                    if (false == Globals.IsTesting)
                    {
                        if (count <= 2 && m_PrevCount >= 3)
                        {
                            Globals.Log("Hide Page, turns out we was on GameScreen page. But ended up on a eariler page. Previous: " + previous);
                        }

                        // A depth of exactly three returns without popping whatever page is on
                        // top.
                        if (   count == 3
                            || MainPage.Navigation.NavigationStack[count - 1].GetType() == typeof(GameScreen))
                        {
                            Globals.Log("Hide Page, but is on GameScreen. current: " + previous + " thePrevious: " + PreviousPage);
                            return;
                        }
                    }
                    if (false == m_IsPopping)
                    {
                        break;
                    }
                    else
                    {
                        int c = 0;
                        // Polls at most 20 times at 101 ms, about two seconds, then clears the
                        // flag and goes back to checking the stack.
                        while (m_IsPopping)
                        {
                            c++;
                            await Task.Delay(101);
                            if (c >= 20)
                            {
                                break;
                            }
                        }
                        m_IsPopping = false;
                    }
                }
                try
                {
                    MainPage.Navigation.NavigationStack[MainPage.Navigation.NavigationStack.Count - 1].BindingContext = null;
                }
                catch (Exception ex)
                {
                    Globals.Log("HidePage() ex: " + ex);
                }
                m_IsPopping = true;
                await MainPage.Navigation.PopAsync(Globals.PageAnimationsEnabled);
                m_IsPopping = false;
            }
            catch (Exception ex)
            {
                Globals.Log("HidePage() Failed on current: " + previous + " thePrevious: " + PreviousPage + ". With ex: " + ex);
            }
            finally
            {
                // The finally block also runs on the early returns, so PreviousPage and
                // m_PrevCount are updated even when nothing was popped.
                PreviousPage = previous;
                m_PrevCount = MainPage.Navigation.NavigationStack.Count;
                m_IsPopping = false;
            }
        }

        public static async void HideAll()
        {
            try
            {
                // Leaves m_IsPopping and PreviousPage unchanged, so a HidePage call after it
                // compares against stale values.
                await MainPage.Navigation.PopToRootAsync(Globals.PageAnimationsEnabled);
            }
            catch (Exception ex)
            {
                Globals.Log("HideAll() ex: " + ex);
            }
        }
    }
}
