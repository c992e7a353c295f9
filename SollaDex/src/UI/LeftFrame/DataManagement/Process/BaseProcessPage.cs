/*
 * Base page for progress screens that rotates advertising images in Image1 while work runs. On
 * Loaded it starts a background thread running BeginThread. That loop marshals each image swap
 * onto the UI thread through Dispatcher.Invoke, sleeps six seconds, and wraps its index within a
 * language-dependent range. Unloaded sets stopAnimation so the loop exits at its next check. Both
 * steps are skipped for the four VersionLine values listed. Derived pages must assign Image1
 * before the page loads, as their constructors do.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace SollaDex.UI.LeftFrame.DataManagement.Process
{
    public class BaseProcessPage : Page
    {
        /// <summary>
        /// Fades opacity from 0 to 1 over three seconds. The same instance is reused on every
        /// BeginThread iteration, so each new image fades in.
        /// </summary>
        private readonly DoubleAnimation d2 = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromSeconds(3)));
        /// <summary>
        /// Checked only at the top of the loop, so the thread may still be asleep for up to six
        /// seconds after Unloaded before it exits.
        /// </summary>
        private bool stopAnimation = false;
        public Image Image1;
        public Thread ImageThread;

        public BaseProcessPage()
        {
            Loaded += BaseProcessPage_Loaded;
            Unloaded += BaseProcessPage_Unloaded;
        }

        private void BaseProcessPage_Unloaded(object sender, RoutedEventArgs e)
        {
            if (Config.VersionLine != "TTA" && Config.VersionLine != "ATL" && Config.VersionLine != "BRIREREL" && Config.VersionLine != "Mivalia")
            {
                stopAnimation = true;
            }
        }

        private void BaseProcessPage_Loaded(object sender, RoutedEventArgs e)
        {
            if (Config.VersionLine != "TTA" && Config.VersionLine != "ATL" && Config.VersionLine != "BRIREREL" && Config.VersionLine != "Mivalia")
            {
                ImageThread = new Thread(BeginThread);
                // A background thread, so it does not keep the process alive when the application
                // closes.
                ImageThread.IsBackground = true;
                ImageThread.Start();
            }
        }

        public delegate void ChangeImage(int i);
        
        /// <summary>
        /// Spins until mm milliseconds have passed, calling DispatcherHelper.DoEvents on each pass
        /// so that pending dispatcher work keeps running. The calling thread stays busy for the
        /// whole wait.
        /// </summary>
        public void Delay(int mm)
        {
            DateTime current = DateTime.Now;
            while (current.AddMilliseconds(mm) > DateTime.Now)
            {
                DispatcherHelper.DoEvents();
            }
        }

        /// <summary>
        /// Fades the image out over one second and swaps Source after 500 ms, partway through the
        /// fade. The local d2 then pins opacity at 1, and the method waits four more seconds. The
        /// caller is held for about 4.5 seconds in all.
        /// </summary>
        public void SetImage(int i)
        {
            var d1 = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromSeconds(1)));
            var d2 = new DoubleAnimation(1, 1, new Duration(TimeSpan.FromSeconds(1)));
            Image1.BeginAnimation(OpacityProperty, d1);
            Delay(500);
            Image1.Source = new BitmapImage(new Uri($"../../../../Resource/Image/advertising/advertising{i}.jpg", UriKind.Relative));
            Image1.BeginAnimation(OpacityProperty, d2);
            Delay(4000);
        }

        /// <summary>
        /// Cycles images 14 to 17 in English and 20 to 24 otherwise. Each step runs SetImage on the
        /// UI thread and then delays a further four seconds. Any exception ends the loop.
        /// </summary>
        public void Start()
        {
            if (Config.Language == SollaDex.Language.English)
            {
                int i = 14;
                while (true)
                {
                    try
                    {
                        Dispatcher.Invoke(() => { SetImage(i); });
                        i++;
                        if (i == 18) i = 14;
                        Delay(4000);
                    }
                    catch (Exception)
                    {
                        return;
                    }
                }
            }
            else
            {
                int i = 20;
                while (true)
                {
                    try
                    {
                        Dispatcher.Invoke(() => { SetImage(i); });
                        i++;
                        if (i == 25) i = 20;
                        Delay(4000);
                    }
                    catch (Exception)
                    {
                        break;
                    }
                }
            }
        }

        public void BeginThread()
        {
            // English cycles advertising30 to 34, other languages 20 to 24. The index is
            // incremented after each display and reset when it reaches 35 or 25. Example in
            // English: 30, 31, 32, 33, 34, then back to 30.
            int index = Config.Language == SollaDex.Language.English ? 30 : 20;
            while (true)
            {
                if (stopAnimation)
                {
                    break;
                }

                try
                {
                    Dispatcher.Invoke(() =>
                    {
                        // The fade-in starts before Source changes, so the new image rises from
                        // zero opacity.
                        Image1.BeginAnimation(OpacityProperty, d2);
                        Image1.Source = new BitmapImage(new Uri($"../../../../Resource/Image/advertising/advertising{index}.jpg", UriKind.Relative));
                    });
                    index++;
                    // The sleep happens on this background thread, which is why every UI change
                    // above goes through Dispatcher.Invoke.
                    Thread.Sleep(6000);
                    if (Config.Language == SollaDex.Language.English)
                    {
                        if (index == 35) index = 30;
                    }
                    else
                    {
                        if (index == 25) index = 20;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception ends the thread without a message; rotation starts again only
                    // on the next Loaded.
                    break;
                }
            }
        }
    }
}
