/*
 * Base class for command views. Once loaded, it finds every Expander in its visual tree and
 * forwards their height changes through ExpanderHeightChanged. It also keeps each expander's open
 * state in the current user's registry. Loaded collects the expanders and restores their states
 * from a subkey made of the static registry key plus _ObjType. Unloaded unsubscribes, writes the
 * states back to that same path and empties the list. Both registry steps are skipped until
 * SetRegistryKey has supplied a key, and because the key and _ObjType are static, every view
 * shares them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Schema;

using DalreLor;

using Microsoft.Win32;

namespace PRIBEREN.Views.CommandViews
{
    public class CommandView : UserControl
    {
        /// <summary>
        /// Static and shared by every view; it is appended to the registry key, so it selects which
        /// subkey the expander states are read from and written to.
        /// </summary>
        public static String _ObjType;

        /// <summary>
        /// Filled on Loaded and cleared on Unloaded; the public Expanders property wraps it in a
        /// new read-only view on each call.
        /// </summary>
        private readonly IList<Expander> _Expanders = new List<Expander>();
        public ReadOnlyCollection<Expander> Expanders => new ReadOnlyCollection<Expander>(_Expanders);
        /// <summary>
        /// Subclasses can override this to return false, which stops ExpanderHeightChanged from
        /// being raised.
        /// </summary>
        protected virtual Boolean ChangeSizeWithExpander { get; set; } = true;

        private static String _RegistyKey;

        // set this in a STATIC command class, to save the exander expander property into registry app extension key
        public static void SetRegistryKey(String key) => _RegistyKey = key;

        public delegate void ExpanderEventHandler(Object sender, SizeChangedEventArgs e);
        /// <summary>
        /// Raised with the expander as sender, and only when its height changed, not its width
        /// alone.
        /// </summary>
        public event ExpanderEventHandler ExpanderHeightChanged;

        /// <summary>
        /// The visual tree is only walked once the control has loaded, so the search runs on Loaded
        /// and not here.
        /// </summary>
        public CommandView()
        {
            Loaded += FindExpanders;
            Unloaded += CleanUpExpanders;
        }

        private void FindExpanders(Object sender, RoutedEventArgs e)
        {
            foreach (var expander in FindDependencyObjects<Expander>(this))
            {
                expander.SizeChanged += ExpanderSizeChanged;
                _Expanders.Add(expander);
            }

            // restore the expander states saved in the registry
            // CommandView: static RegistryKey
            // Editkorrekturen: static _ObjType
            if (!String.IsNullOrEmpty(_RegistyKey))
            {
                try
                {
                    // Opened read-only; a missing subkey gives null, which leaves every expander
                    // in its XAML state.
                    var settingsKey = Registry.CurrentUser.OpenSubKey(_RegistyKey + "\\" + _ObjType, false);
                    foreach (var expander in _Expanders)
                    {
                        if (settingsKey != null && settingsKey.GetValue(expander.Name) != null)
                        {
                            // Values are keyed by the expander's Name; a stored value that
                            // Convert.ToBoolean cannot parse throws and ends in the message box
                            // below.
                            expander.IsExpanded = Convert.ToBoolean(settingsKey.GetValue(expander.Name));
                        }
                    }

                    settingsKey?.Close();
                }
                catch (Exception ec)
                {
                    MessageBox.Show(ec.Message, @"Fehler beim Lesen aus der Registry!");
                }
            }
        }

        private void ExpanderSizeChanged(Object sender, SizeChangedEventArgs e)
        {
            if (ChangeSizeWithExpander)
            {
                if (sender is Expander && e.HeightChanged)
                {
                    ExpanderHeightChanged?.Invoke(sender, e);
                }
            }
        }

        private void CleanUpExpanders(Object sender, RoutedEventArgs e)
        {
            foreach (var expander in _Expanders)
            {
                expander.SizeChanged -= ExpanderSizeChanged;
            }

            // on close copy the data into registry
            // CommandView: static RegistryKey
            // Editkorrekturen: static _ObjType
            if (!String.IsNullOrEmpty(_RegistyKey))
            {
                try
                {
                    // Opened for read and write under the same path the load step reads, so states
                    // saved here come back on the next Loaded.
                    var settingsKey = Main.createRegKeyEx(RegistryRoot.kCurrentUser, _RegistyKey + "\\" + _ObjType, Main.kRegOptionNonVolatile, Main.kRegRead | Main.kRegWrite);
                    foreach (var expander in _Expanders)
                    {
                        settingsKey.SetValue(expander.Name, expander.IsExpanded);
                    }

                    settingsKey.Close();
                }
                catch (Exception ec)
                {
                    MessageBox.Show(ec.Message, @"Fehler beim Schreiben in die Registry!");
                }
            }

            // A later Loaded adds the expanders again, so without this clear the list would hold
            // duplicates.
            _Expanders.Clear();
        }

        /// <summary>
        /// Lazy depth-first walk of the visual tree: each child is yielded if it is a T, then its
        /// own children are searched, so expanders nested inside expanders are found too; a null
        /// start yields nothing.
        /// </summary>
        private IEnumerable<T> FindDependencyObjects<T>(DependencyObject dependencyObject)
            where T : DependencyObject
        {
            if (dependencyObject == null)
            {
                yield break;
            }

            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(dependencyObject); i++)
            {
                var childObject = VisualTreeHelper.GetChild(dependencyObject, i);
                if (childObject is T frameworkElement)
                {
                    yield return frameworkElement;
                }

                foreach (var recursiveChild in FindDependencyObjects<T>(childObject))
                {
                    yield return recursiveChild;
                }
            }
        }
    }
}
