/*
 * Turns an editable ComboBox into a directory lookup. Each letter or digit typed queues a search,
 * and a timer debounces the queue so only the newest search runs after Delay milliseconds of
 * quiet. The search finds users or groups whose name contains the typed text, translates each
 * match's SID to an account name and shows the names as the drop-down items. The key handler, the
 * timer callback and the search body share the task queue, the executing flag and a one-slot
 * semaphore. The handler runs on the UI thread and the timer and search run off it, so UI changes
 * go through Extensions.RunOnUI.
 */
using ConfigMgrPortalInstaller.Utilities;
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Threading;
using Timer = System.Timers.Timer;

namespace ConfigMgrPortalInstaller.Behaviors
{
    public class AdAutocompleteDropDownBehavior : Behavior<ComboBox>
    {



        #region Minimal Chars

        /// <summary>
        /// Shortest text, in characters, that starts a search. The check is repeated after a domain
        /// prefix is stripped, so with MinimumChars 3, DOMAIN\jo searches nothing because only jo
        /// is left.
        /// </summary>
        public int MinimumChars
        {
            get { return (int)GetValue(MinimumCharsProperty); }
            set { SetValue(MinimumCharsProperty, value); }
        }
        public static readonly DependencyProperty MinimumCharsProperty =
          DependencyProperty.Register("MinimumChars", typeof(int), typeof(AdAutocompleteDropDownBehavior), new PropertyMetadata(1));

        #endregion

        #region AD search type

        /// <summary>
        /// Written into the filter's objectCategory term by enum name. When it is User, a domain
        /// prefix before a backslash is dropped from the text.
        /// </summary>
        public AdSearchTypes ADSearchType
        {
            get { return (AdSearchTypes)GetValue(ADSearchTypeProperty); }
            set { SetValue(ADSearchTypeProperty, value); }
        }
        public static readonly DependencyProperty ADSearchTypeProperty =
          DependencyProperty.Register("ADSearchType", typeof(AdSearchTypes), typeof(AdAutocompleteDropDownBehavior), new PropertyMetadata(AdSearchTypes.Group));

        #endregion

        #region Delay

        /// <summary>
        /// Quiet time in milliseconds before the queued search runs; while no search is executing,
        /// every accepted key press restarts it.
        /// </summary>
        public int Delay
        {
            get { return (int)GetValue(DelayProperty); }
            set { SetValue(DelayProperty, value); }
        }
        public static readonly DependencyProperty DelayProperty =
          DependencyProperty.Register("Delay", typeof(int), typeof(AdAutocompleteDropDownBehavior), new PropertyMetadata(300));

        #endregion

        #region Search spinner

        /// <summary>
        /// True from the start of a search until its results, or an empty list, are shown; it can
        /// be bound to a busy indicator.
        /// </summary>
        public bool IsSearching
        {
            get { return (bool)GetValue(IsSearchingProperty); }
            set { SetValue(IsSearchingProperty, value); }
        }

        #endregion
        public static readonly DependencyProperty IsSearchingProperty =
            DependencyProperty.Register("IsSearching", typeof(bool), typeof(AdAutocompleteDropDownBehavior), new PropertyMetadata(false));


        protected override void OnAttached()
        {
            // Removing the handler first keeps a second attach from subscribing it twice. The box
            // is made editable because searches read the text the user types.
            AssociatedObject.KeyUp -= AssociatedObject_KeyUp;
            AssociatedObject.KeyUp += AssociatedObject_KeyUp;

            AssociatedObject.IsEditable = true;
            base.OnAttached();
        }

        private HashSet<Key> ignoreKeys = new HashSet<Key>()
        {
            Key.Up,Key.Down,Key.Left,Key.Right,Key.Tab,Key.Return,Key.Next,Key.Prior
        };

        /// <summary>
        /// Searches waiting for the timer; only the last one in the list when the timer fires is
        /// started, and the rest are dropped.
        /// </summary>
        private readonly List<Task> _searchTaskQueue = new List<Task>();
        /// <summary>
        /// Each call replaces the timer with a fresh one, so a burst of keys keeps pushing the
        /// start back. With Delay 300 and keys at 0, 200 and 400 ms, the timer fires at 700 ms and
        /// runs only the third search. While a search is executing, the timer is left alone and the
        /// task just waits in the queue.
        /// </summary>
        private void QueueSearchTask(Task task, int delay)
        {
            // The queue is locked because the timer's thread takes from it.
            lock (_searchTaskQueue)
                _searchTaskQueue.Add(task);

            if (!_searchExecuting)
            {
                // Unhooking and disposing the old timer keeps it from firing a search once it has
                // been replaced.
                _searchTaskTimer.Elapsed -= searchTaskTimer_Elapsed;
                _searchTaskTimer.Dispose();
                _searchTaskTimer = new Timer(delay);
                _searchTaskTimer.Elapsed += searchTaskTimer_Elapsed;
                _searchTaskTimer.Interval = delay;
                _searchTaskTimer.Start();
            }
        }

        private Timer _searchTaskTimer = new Timer();

        /// <summary>
        /// Runs on a thread-pool thread. Stopping the timer first keeps it from firing again during
        /// the search. After the await, tasks queued in the meantime restart the same timer with
        /// its previous interval.
        /// </summary>
        async void searchTaskTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                _searchTaskTimer.Stop();
                Task task;
                lock (_searchTaskQueue)
                {
                    task = _searchTaskQueue.LastOrDefault();
                    _searchTaskQueue.Clear();
                }

                _searchExecuting = true;
                // The task wraps an async lambda as an Action, so this await ends at the lambda's
                // first yield. Searches are kept from overlapping by _searchSemaphore.
                task.Start();
                await task;
                _searchExecuting = false;

                // Check if another search task queued in background
                if (_searchTaskQueue.Count > 0)
                {
                    _searchTaskTimer.Start();
                }
            }
            catch (Exception ex)
            {
                // A task that could not start or run must not block every later search.
                _searchExecuting = false;
            }
        }

        /// <summary>
        /// Set while the timer callback is starting a search; QueueSearchTask reads it to leave the
        /// running timer alone.
        /// </summary>
        private bool _searchExecuting = false;
        /// <summary>
        /// One slot, so only one search body runs at a time; it is taken at the start of each task
        /// and released at its end.
        /// </summary>
        private SemaphoreSlim _searchSemaphore = new SemaphoreSlim(1);
        private void AssociatedObject_KeyUp(object sender, KeyEventArgs e)
        {
         
            try
            {
                // Key.D0 through Key.Z covers the top-row digit keys and the letter keys, so
                // arrows, Backspace, Delete and punctuation start no search.
                if (e.Key < Key.D0 || e.Key > Key.Z)
                {
                    e.Handled = false;
                    return;
                }



                // Property values and the box's text are read here on the UI thread, because
                // dependency objects throw when read from another thread and the search body runs
                // elsewhere.
                int minChars = this.MinimumChars;
                if (AssociatedObject.Text.Length < minChars)
                    return;

                var adSearchType = ADSearchType;
                var enteredText = AssociatedObject.Text;

                // Built unstarted; the timer callback starts it, so a search superseded before the
                // timer fires never runs.
                var task = new Task(async () =>
                {
                    await _searchSemaphore.WaitAsync();
                    Extensions.RunOnUI(() =>
                    {
                        IsSearching = true;
                    });

                    // user wants to search by domain name and entered username, parsing
                    if (adSearchType == AdSearchTypes.User && enteredText.Contains("\\"))
                    {
                        // Contains guarantees at least two parts, so index 1 exists: DOMAIN\jsm
                        // gives jsm, and a\b\c gives b.
                        enteredText = enteredText.Split(new char[] { '\\' }).ElementAtOrDefault(1);
                    }
                    // check entered phrase if of min length again, because after parsing it can have less chars
                    if (enteredText.Length < minChars)
                    {
                        // Too short after parsing, so nothing is searched and the list stays as it
                        // was; the spinner is turned off again.
                        e.Handled = false;
                        Extensions.RunOnUI(() =>
                        {
                            IsSearching = false;
                        });
                    }
                    else
                    {
                        // Searching AD by entered string
                        using DirectorySearcher searcher = new DirectorySearcher();
                        // The typed text is escaped and wrapped in wildcards, so jsm in a User
                        // search becomes (&(objectCategory=User)(name=*jsm*)), matching names that
                        // contain it anywhere.
                        searcher.Filter =
                            $"(&(objectCategory={adSearchType})(name=*{EscapeLdapFilterValue(enteredText)}*))";
                        // At most ten entries come back, ordered by samaccountname, which keeps
                        // the drop-down short.
                        searcher.Sort = new SortOption("samaccountname", SortDirection.Ascending);
                        searcher.SizeLimit = 10;
                        try
                        {
                            // The result collection holds directory handles, so it is disposed
                            // once the names are read, or when reading them throws.
                            using var resultsLocal = searcher.FindAll();
                            // if AD have any data, do something
                            if (resultsLocal.Count > 0)
                            {
                                var results = new List<string>();
                                for (int k = 0; k < resultsLocal.Count; k++)
                                {
                                    var result = resultsLocal[k];
                                    var objectSids = result.Properties["objectsid"];
                                    // The first objectsid value is the binary SID, which is
                                    // translated to an NTAccount whose text has the DOMAIN\name
                                    // form. A missing or untranslatable SID throws into the catch
                                    // below, which shows an empty list instead of partial results.
                                    var sidBytes = (byte[])objectSids[0];

                                    var sid = new SecurityIdentifier(sidBytes, 0);

                                    var ntAccount = (NTAccount)sid.Translate(typeof(NTAccount));
                                    results.Add(ntAccount.ToString());
                                }


                                // A search queued while this one ran makes these results stale.
                                // They are not shown, and IsSearching stays set for the newer
                                // search to clear.
                                if (_searchTaskQueue.Count == 0)
                                {
                                    Extensions.RunOnUI(() =>
                                    {
                                        e.Handled = true;
                                        AssociatedObject.ItemsSource = results;

                                        // Check to keyboard focus to combobox
                                        if (AssociatedObject.IsKeyboardFocusWithin)
                                        {
                                            // PART_EditableTextBox is the text box inside an
                                            // editable ComboBox's template. Its caret is saved
                                            // before the drop-down opens and put back with nothing
                                            // selected, so further typing continues at the caret
                                            // instead of replacing selected text.
                                            TextBox tempTextBox = AssociatedObject.GetAllChildren().OfType<TextBox>()
                                                    .Where(c => c.Name == "PART_EditableTextBox")
                                                    .FirstOrDefault();

                                            int iSavedStart = 0;
                                            if (tempTextBox != null)
                                            {
                                                iSavedStart = tempTextBox.SelectionStart;
                                            }

                                            AssociatedObject.IsDropDownOpen = true;

                                            tempTextBox.SelectionStart = iSavedStart;
                                            tempTextBox.SelectionLength = 0;
                                        }

                                        IsSearching = false;
                                    });
                                }
                            }
                            else
                            {
                                // With no matches, the old items are cleared rather than left in
                                // the list.
                                Extensions.RunOnUI(() =>
                                {
                                    e.Handled = true;
                                    AssociatedObject.ItemsSource = new List<string>();
                                    IsSearching = false;
                                });
                            }
                        }
                        // if AD is unavailable, joy !
                        catch
                        {
                            // Any failure in the search or the SID translation ends the same way
                            // as no matches: an empty list and the spinner off.
                            Extensions.RunOnUI(() =>
                            {
                                e.Handled = true;
                                AssociatedObject.ItemsSource = new List<string>();
                                IsSearching = false;
                            });
                        }
                    }
                    // Every branch above ends here, so the next search waiting on the semaphore
                    // can go ahead.
                    _searchSemaphore.Release();
                });

                QueueSearchTask(task, Delay);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Replaces backslash, asterisk, parentheses and NUL with a backslash and the character's
        /// two-digit hex code, so typed text is matched literally rather than read as filter syntax
        /// or a wildcard: jo*n becomes jo\2an.
        /// </summary>
        internal static string EscapeLdapFilterValue(string value)
        {
            var sb = new StringBuilder();
            foreach (var ch in value)
            {
                switch (ch)
                {
                    case '\\': sb.Append(@"\5c"); break;
                    case '*': sb.Append(@"\2a"); break;
                    case '(': sb.Append(@"\28"); break;
                    case ')': sb.Append(@"\29"); break;
                    case '\0': sb.Append(@"\00"); break;
                    default: sb.Append(ch); break;
                }
            }
            return sb.ToString();
        }


        private string ParseDomainFromPath(string path)
        {
            try
            {
                var parts = path.Split(new string[] { ",DC=" }, StringSplitOptions.None);
                var domains = parts.Skip(1).Take(parts.Length - 2).ToArray();
                return string.Join(".", domains);
            }
            catch
            {
                return "";
            }
        }
    }
}
