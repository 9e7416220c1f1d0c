using DalreLor;
using PRIBEREN.Model.Application;
using PRIBEREN.ViewModels.Core;
using PRIBEREN.ViewModels.Persistence;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;

namespace PRIBEREN.ViewModels.ControlVMs
{
    /// <summary>
    /// Keeps the values of the [Persistent] properties of a command window per command key, so the
    /// next opening of the same command starts with the settings last applied. With a registry key
    /// set, the saved groups are kept under it per command and outlive the program run; without
    /// one they live as long as the program runs.
    /// </summary>
    public class PersistentPropertyVM : BaseVM
    {
        private const int MaxSavedGroups = 10;

        private static readonly Dictionary<string, List<PersistentPropertyGroup>> _SavedGroups = new Dictionary<string, List<PersistentPropertyGroup>>();
        private static readonly Dictionary<string, PersistentPropertyGroup> _SavedUngrouped = new Dictionary<string, PersistentPropertyGroup>();
        private static string _RegistryKey;

        private readonly object _Owner;
        private readonly string _Key;
        private readonly List<Tuple<PropertyInfo, PersistentAttribute>> _Properties;
        private PersistentPropertyGroup _SelectedPropertyGroup;
        private bool _IsDirty;
        private bool _IsLoading;

        private Action<PersistentPropertyGroup> _PropertyGroupLoaded;

        /// <summary>A handler registered as the window is made gets the group that the window opened with.</summary>
        public event Action<PersistentPropertyGroup> PropertyGroupLoadedEventHandler
        {
            add
            {
                _PropertyGroupLoaded += value;
                if (!IsDefaultSelected)
                    value(_SelectedPropertyGroup);
            }
            remove { _PropertyGroupLoaded -= value; }
        }

        // set at the add-in start to the application's registry key, as for the CommandView expanders
        public static void SetRegistryKey(string key) => _RegistryKey = key;

        public PersistentPropertyVM(object owner, string key)
        {
            _Owner = owner;
            _Key = key;
            _Properties = owner.GetType()
                .GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Select(info => Tuple.Create(info, info.GetCustomAttribute<PersistentAttribute>(true)))
                .Where(item => item.Item2 != null && item.Item1.GetIndexParameters().Length == 0)
                .ToList();

            PropertyGroups = new ObservableCollection<PersistentPropertyGroup> { Capture(Text.DB["PLT_PersistentPropertyVM_001", "Standard"], true, true) };
            List<PersistentPropertyGroup> saved;
            lock (_SavedGroups)
            {
                if (!_SavedGroups.TryGetValue(key, out saved) || !string.IsNullOrEmpty(_RegistryKey))
                    _SavedGroups[key] = saved = ReadSaved();
                foreach (var group in saved.OrderByDescending(group => group.AccessTime))
                    PropertyGroups.Add(group);
                if (_SavedUngrouped.TryGetValue(key, out var ungrouped))
                    Load(ungrouped);
            }

            if (_Owner is INotifyPropertyChanged notifier)
                notifier.PropertyChanged += OwnerPropertyChanged;

            // The most recently applied group is loaded; without one the window keeps the default
            // values it already has.
            if (PropertyGroups.Count > 1)
                SelectedPropertyGroup = PropertyGroups[1];
            else
                _SelectedPropertyGroup = PropertyGroups[0];
        }

        public ObservableCollection<PersistentPropertyGroup> PropertyGroups { get; }

        /// <summary>
        /// Selecting a group writes its values into the owner, raises PropertyGroupLoadedEventHandler
        /// and leaves the window clean.
        /// </summary>
        public PersistentPropertyGroup SelectedPropertyGroup
        {
            get => _SelectedPropertyGroup;
            set
            {
                if (value == null || ReferenceEquals(_SelectedPropertyGroup, value))
                    return;
                _SelectedPropertyGroup = value;
                Load(value);
                NotifyPropertyChanged();
                NotifyPropertyChanged(nameof(IsDefaultSelected));
                _PropertyGroupLoaded?.Invoke(value);
                IsDirty = false;
            }
        }

        public bool IsDefaultSelected => _SelectedPropertyGroup == null || _SelectedPropertyGroup.IsDefault;

        /// <summary>True when the owner's values differ from the selected group.</summary>
        public bool IsDirty
        {
            get => _IsDirty;
            set
            {
                if (_IsDirty != value)
                {
                    _IsDirty = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public void UpdateIsDirty()
        {
            if (_SelectedPropertyGroup == null)
                return;
            IsDirty = !Matches(_SelectedPropertyGroup);
        }

        /// <summary>
        /// Called after a successful apply: the current values become the most recent saved group
        /// of this command (an equal saved group is reused), and the non-groupable values are kept.
        /// </summary>
        public void UpdateAccessTime()
        {
            lock (_SavedGroups)
            {
                var saved = _SavedGroups[_Key];
                var group = saved.FirstOrDefault(Matches);
                if (group == null)
                {
                    group = Capture(DateTime.Now.ToString("g"), false, true);
                    saved.Add(group);
                    PropertyGroups.Add(group);
                    while (saved.Count > MaxSavedGroups)
                    {
                        var oldest = saved.OrderBy(item => item.AccessTime).First();
                        saved.Remove(oldest);
                        PropertyGroups.Remove(oldest);
                    }
                }
                group.AccessTime = DateTime.Now;
                _SavedUngrouped[_Key] = Capture(_Key, false, false);
                _SelectedPropertyGroup = group;
                if (!string.IsNullOrEmpty(_RegistryKey))
                {
                    // group i in the subkey i of the command, the ungrouped values in the command's key
                    for (var i = 0; i < saved.Count; i++)
                    {
                        var registry = Registry(@"\" + i);
                        registry.WriteString("GroupName", saved[i].Name);
                        registry.WriteDateTime("AccessTime", saved[i].AccessTime);
                        Write(registry, saved[i]);
                    }
                    Write(Registry(""), _SavedUngrouped[_Key]);
                }
            }
            NotifyPropertyChanged(nameof(SelectedPropertyGroup));
            NotifyPropertyChanged(nameof(IsDefaultSelected));
            IsDirty = false;
        }

        /// <summary>The window closes: changes of the owner are no longer followed.</summary>
        public void Complete()
        {
            if (_Owner is INotifyPropertyChanged notifier)
                notifier.PropertyChanged -= OwnerPropertyChanged;
        }

        private void OwnerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_IsLoading)
                return;
            if (_Properties.Any(item => item.Item1.Name == e.PropertyName && item.Item2.IsGroupable && item.Item2.CompareValue))
                UpdateIsDirty();
        }

        private ApplicationRegistry Registry(string subKey) => new ApplicationRegistry(_RegistryKey + @"\" + _Key + subKey);

        /// <summary>The groups saved in the registry; the ungrouped values found there are kept too.</summary>
        private List<PersistentPropertyGroup> ReadSaved()
        {
            var saved = new List<PersistentPropertyGroup>();
            if (string.IsNullOrEmpty(_RegistryKey))
                return saved;
            for (var i = 0; Registry(@"\" + i).ReadString("GroupName", null) is string name; i++)
                saved.Add(Read(Registry(@"\" + i), new PersistentPropertyGroup(name, false) { AccessTime = Registry(@"\" + i).ReadDateTime("AccessTime", DateTime.MinValue) }, true));
            var ungrouped = Read(Registry(""), new PersistentPropertyGroup(_Key, false), false);
            if (ungrouped.Count > 0)
                _SavedUngrouped[_Key] = ungrouped;
            return saved;
        }

        /// <summary>Each value is kept as the XML of a DataContractSerializer of its property's type.</summary>
        private PersistentPropertyGroup Read(ApplicationRegistry registry, PersistentPropertyGroup group, bool groupable)
        {
            foreach (var item in _Properties.Where(item => item.Item2.IsGroupable == groupable))
            {
                if (!(registry.ReadString(item.Item1.Name, null) is string xml))
                    continue;
                try
                {
                    // a collection declared by its interface is read into the owner's own collection type, not into an array
                    var type = item.Item1.PropertyType.IsInterface ? item.Item1.GetValue(_Owner)?.GetType() ?? item.Item1.PropertyType : item.Item1.PropertyType;
                    using (var reader = XmlReader.Create(new StringReader(xml)))
                        group.Add(new PersistentProperty(item.Item1.Name, new DataContractSerializer(type).ReadObject(reader)));
                }
                catch (Exception ex)
                {
                    ExceptionLogger.logException(ex);
                }
            }
            return group;
        }

        /// <summary>A value that cannot be serialized is logged and stays in memory only.</summary>
        private void Write(ApplicationRegistry registry, PersistentPropertyGroup group)
        {
            foreach (var property in group)
            {
                try
                {
                    var text = new StringWriter();
                    using (var writer = XmlWriter.Create(text))
                        new DataContractSerializer(_Properties.First(item => item.Item1.Name == property.Name).Item1.PropertyType).WriteObject(writer, property.Value);
                    registry.WriteString(property.Name, text.ToString());
                }
                catch (Exception ex)
                {
                    ExceptionLogger.logException(ex);
                }
            }
        }

        private PersistentPropertyGroup Capture(string name, bool isDefault, bool groupable)
        {
            var group = new PersistentPropertyGroup(name, isDefault);
            foreach (var item in _Properties.Where(item => item.Item2.IsGroupable == groupable && item.Item1.CanRead))
                group.Add(new PersistentProperty(item.Item1.Name, Copy(item.Item1.GetValue(_Owner))));
            return group;
        }

        private void Load(PersistentPropertyGroup group)
        {
            _IsLoading = true;
            try
            {
                foreach (var property in group)
                {
                    var item = _Properties.FirstOrDefault(p => p.Item1.Name == property.Name);
                    if (item == null || !item.Item2.LoadValue || (property.Value == null && !item.Item2.LoadIfNull))
                        continue;
                    var setter = item.Item1.GetSetMethod(true);
                    if (setter != null)
                        setter.Invoke(_Owner, new[] { Copy(property.Value) });
                }
            }
            finally
            {
                _IsLoading = false;
            }
        }

        private bool Matches(PersistentPropertyGroup group)
        {
            foreach (var item in _Properties.Where(item => item.Item2.IsGroupable && item.Item2.CompareValue && item.Item1.CanRead))
            {
                var saved = group.FirstOrDefault(property => property.Name == item.Item1.Name);
                if (saved != null && !AreEquivalent(item.Item1.GetValue(_Owner), saved.Value))
                    return false;
            }
            return true;
        }

        private static bool AreEquivalent(object current, object saved)
        {
            if (current is IPersistentEquivalence equivalence)
                return equivalence.IsEquivalentTo(saved);
            if (current is IEnumerable currentItems && !(current is string) && saved is IEnumerable savedItems)
            {
                var left = currentItems.Cast<object>().ToList();
                var right = savedItems.Cast<object>().ToList();
                return left.Count == right.Count && left.Zip(right, AreEquivalent).All(equal => equal);
            }
            return Equals(current, saved);
        }

        /// <summary>
        /// A generic collection is saved as a new collection of its own type, so later changes of
        /// the window's list do not change the saved one; other values are kept as they are.
        /// </summary>
        private static object Copy(object value)
        {
            if (value == null || value is string)
                return value;
            var type = value.GetType();
            if (type.IsGenericType && value is IEnumerable)
            {
                var itemType = type.GetGenericArguments().Last();
                var constructor = type.GetConstructor(new[] { typeof(IEnumerable<>).MakeGenericType(itemType) });
                if (constructor != null)
                    return constructor.Invoke(new[] { value });
            }
            return value;
        }
    }
}
