/*
 * Shows a popup list of suggestions from ItemsSource under a WPF text box and narrows it as the
 * user types. Non-null items are copied into a private collection, and each item gets one or more
 * CodeBindings from TextPathMappings or TextPath. A CollectionViewSource then keeps the items
 * whose bound text contains the trimmed input and records a best match, which becomes the list's
 * selection. Each edit pushes Text to its binding and restarts a 200 ms timer whose tick opens or
 * closes the popup. Keys and clicks move the selection, copy the selected item's text into the box
 * and raise ItemSelected or TextCommitted. Bindings must be rebuilt after the items change and
 * before the view is built, because filtering and sorting read the bindings map.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using zalbera.utilities;
using zalbera.utilities.Binding;
using zalbera.utilities.Collections;
using zalbera.utilities.controls.Adorners;
using zalbera.utilities.TreeHelpers;
using zalbera.utilities.Types;
using TextBox = System.Windows.Controls.TextBox;

namespace zalbera.utilities.controls.Text
{
    public class IntellisenseTextBox : TextBox
    {
        #region Events

        /// <summary>
        /// Raised by ProcessSelectedItem when the list has a selection and events are requested: by
        /// a left click on a list item with no modifier keys, or by Ctrl+Enter in the box. Return
        /// inside the list selects without raising it.
        /// </summary>
        public static readonly RoutedEvent ItemSelectedEvent = EventManager.RegisterRoutedEvent(
            "ItemSelected", RoutingStrategy.Bubble, typeof(RoutedEventHandler),
            typeof(IntellisenseTextBox));

        /// <summary>
        /// Raised by ProcessSelectedItem when the list has no selection and events are requested. A
        /// handler that sets Handled makes the box take focus and select all its text.
        /// </summary>
        public static readonly RoutedEvent TextCommittedEvent = EventManager.RegisterRoutedEvent(
            "TextCommitted", RoutingStrategy.Bubble, typeof(RoutedEventHandler),
            typeof(IntellisenseTextBox));

        public event RoutedEventHandler ItemSelected
        {
            add { AddHandler(ItemSelectedEvent, value); }
            remove { RemoveHandler(ItemSelectedEvent, value); }
        }

        public event RoutedEventHandler TextCommitted
        {
            add { AddHandler(TextCommittedEvent, value); }
            remove { RemoveHandler(TextCommittedEvent, value); }
        }
        #endregion

        #region Dependency Properties

        #region CanPopUp

        /// <summary>
        /// Defaults to true. When false, OpenPopup does nothing, and an ItemsSource change hides
        /// the popup and returns before the items are rebuilt.
        /// </summary>
        public static readonly DependencyProperty CanPopUpProperty = DependencyProperty.Register("CanPopUp",
            typeof(bool),
            typeof(IntellisenseTextBox),
            new PropertyMetadata(true));

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="IntellisenseTextBox"/> can open up the popup when displaying content.
        /// </summary>
        /// <value><c>true</c> if popup; otherwise, <c>false</c>.</value>
        public bool CanPopUp
        {
            get { return (bool)GetValue(CanPopUpProperty); }
            set { SetValue(CanPopUpProperty, value); }
        }

        #endregion

        #region ItemTemplate

        /// <summary>
        /// AddOwner shares the ItemsControl property itself. The constructor's binding of _listBox
        /// on ItemTemplateProperty therefore sets the list box's own ItemTemplate from this box's
        /// value.
        /// </summary>
        public static readonly DependencyProperty ItemTemplateProperty = ItemsControl.ItemTemplateProperty.AddOwner(
            typeof(IntellisenseTextBox));

        /// <summary>
        /// Gets or sets the data template used to display the content each item in the popup.
        /// </summary>
        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }
        #endregion

        #region ItemTemplateSelector

        /// <summary>
        /// Shared with ItemsControl in the same way, so the list box picks up this selector through
        /// the constructor's binding.
        /// </summary>
        public static readonly DependencyProperty ItemTemplateSelectorProperty =
            ItemsControl.ItemTemplateSelectorProperty.AddOwner(typeof(IntellisenseTextBox));

        /// <summary>
        /// Gets or sets the data template selector used to display the popup's content.
        /// </summary>
        public DataTemplateSelector ItemTemplateSelector
        {
            get { return (DataTemplateSelector)GetValue(ItemTemplateSelectorProperty); }
            set { SetValue(ItemTemplateSelectorProperty, value); }
        }
        #endregion

        #region TextPath

        public static readonly DependencyProperty TextPathProperty = DependencyProperty.Register("TextPath",
            typeof(PropertyPath),
            typeof(IntellisenseTextBox),
            new PropertyMetadata
            {
                PropertyChangedCallback =
                    (d, e) => ((IntellisenseTextBox)d).TextPathPropertyChanged(e)
            });

        /// <summary>
        /// Gets or sets the property path to the value on the data item to use as the text value.
        /// </summary>
        public PropertyPath TextPath
        {
            get { return (PropertyPath)GetValue(TextPathProperty); }
            set { SetValue(TextPathProperty, value); }
        }

        private void TextPathPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            var textPath = (PropertyPath)e.NewValue;
            if (textPath != null)
            {
                // Lets the list's own type-to-search, turned on in the constructor, find items by
                // the same path used for the box text.
                TextSearch.SetTextPath(_listBox, textPath.Path);
            }
            else
            {
                TextSearch.SetTextPath(_listBox, null);
            }

            // Bindings must be rebuilt here because IsItemIncluded and the sort in
            // UpdateViewSource read them rather than TextPath directly.
            ProcessTextPathChange();
        }

        private static readonly DependencyProperty BestMatchItemProperty = DependencyProperty.Register("BestMatchItem",
            typeof(object),
            typeof(IntellisenseTextBox),
            new PropertyMetadata(null));

        /// <summary>
        /// Mirrors _bestMatchItem. TryToMatchItem writes it during filtering and RefreshList clears
        /// it before each pass. Setting it from outside does not change _bestMatchItem, so it has
        /// no effect on the list selection.
        /// </summary>
        public object BestMatchItem
        {
            get { return GetValue(BestMatchItemProperty); }
            set { SetValue(BestMatchItemProperty, value); }
        }

        private static readonly DependencyPropertyKey SelectedItemPropertyKey =
            DependencyProperty.RegisterReadOnly("SelectedItem", typeof(object),
                typeof(IntellisenseTextBox), new PropertyMetadata(null));

        public static readonly DependencyProperty SelectedItemProperty = SelectedItemPropertyKey.DependencyProperty;

        /// <summary>
        /// Set only from ListBox_SelectionChanged, to the first added item. Clearing the list
        /// selection leaves the last value in place.
        /// </summary>
        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            private set { SetValue(SelectedItemPropertyKey, value); }
        }
        #endregion

        #region ItemsSource

        public static readonly DependencyProperty ItemsSourceProperty = ItemsControl.ItemsSourceProperty.AddOwner(
            typeof(IntellisenseTextBox), new PropertyMetadata
            {
                PropertyChangedCallback = (d, e) => ((IntellisenseTextBox)d).ItemsSourcePropertyChanged(e)
            });

        private void ItemsSourcePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Returns before the old collection is unsubscribed and before _items is rebuilt, so
            // those keep their previous state until a later change with CanPopUp true.
            if (!CanPopUp)
            {
                _popup.Hide();
                return;
            }

            // The rebuild is queued at Render priority rather than run inside the property-change
            // callback. The lambda keeps e, so the old and new values stay those of this change.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (e.OldValue is INotifyCollectionChanged oldValue)
                {
                    // A weak subscription does not let the source collection keep this control
                    // alive. Removing it from the old collection stops that collection from
                    // editing _items.
                    WeakEventManager<INotifyCollectionChanged, NotifyCollectionChangedEventArgs>.RemoveHandler(oldValue, "CollectionChanged", ItemsSource_CollectionChanged);
                }

                // The view source wraps the previous _items instance, so it is dropped before
                // _items is replaced.
                _listBoxCvs = null;
                UpdateItems();

                var newValue = e.NewValue as INotifyCollectionChanged;
                if (newValue != null)
                {
                    WeakEventManager<INotifyCollectionChanged, NotifyCollectionChangedEventArgs>.AddHandler(newValue, "CollectionChanged", ItemsSource_CollectionChanged);
                }

                // Bindings are keyed by the items in _items, so they can only be built after
                // UpdateItems has filled it.
                UpdateTextPathBindings();
                // When the popup is closed and the box is empty, _listBoxCvs stays null until
                // Loaded, Refresh or a Reset builds the view.
                if ((_popup != null && _popup.IsOpen) || !string.IsNullOrEmpty(Text))
                {
                    UpdateViewSource();
                }
            }), DispatcherPriority.Render);
        }

        private void UpdateItems()
        {
            // A null source clears both collections and hides the popup. _listBoxCvs is left as it
            // is.
            var newItems = ItemsSource;
            if (newItems == null)
            {
                _items = null;
                Items = null;
                _popup.Hide();
                return;
            }

            // Both paths drop null entries. _items never holds null, which the dictionary keys and
            // the GetType calls later rely on.
            if (newItems is CompositeCollection compositeCollection)
            {
                var newList = compositeCollection.Items().Where(x => x != null);
                _items = new ObservableCollection<object>(newList);
            }
            else
            {
                _items = new ObservableCollection<object>(newItems.Cast<object>().Where(x => x != null));
            }

            // An empty source still gets an empty Items wrapper, so bound consumers see zero items
            // rather than the previous list.
            if (_items.Count == 0)
            {
                _popup.Hide();
            }

            // Items wraps the same _items instance, so incremental edits from
            // ItemsSource_CollectionChanged show through it without replacing the wrapper.
            Items = new ReadOnlyObservableCollection<object>(_items);
        }

        private void ItemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A Reset carries no OldItems or NewItems, so items, bindings and the view are all
            // rebuilt from the source.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                UpdateItems();
                UpdateTextPathBindings();
                UpdateViewSource();
                return;
            }

            if (e.OldItems != null)
            {
                // A removal alone neither rebuilds bindings nor refreshes the view.
                _items.RemoveRange(e.OldItems.Cast<object>());
            }

            if (e.NewItems != null)
            {
                // Added nulls are dropped as in UpdateItems. Bindings are rebuilt for all items
                // before the filter runs again.
                _items.AddRange(e.NewItems.Cast<object>().Where(x => x != null));
                UpdateTextPathBindings();
                RefreshList();
            }
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }
        #endregion

        #region Items

        private static readonly DependencyPropertyKey ItemsPropertyKey = DependencyProperty.RegisterReadOnly("Items",
            typeof(IEnumerable), typeof(IntellisenseTextBox), new PropertyMetadata(null));

        public static readonly DependencyProperty ItemsProperty = ItemsPropertyKey.DependencyProperty;

        public IEnumerable Items
        {
            get { return (IEnumerable)GetValue(ItemsProperty); }
            private set { SetValue(ItemsPropertyKey, value); }
        }
        #endregion

        #region TextPathMappings

        /// <summary>
        /// Registered privately but reachable through the public CLR property. Any replacement of
        /// the collection rebuilds the bindings.
        /// </summary>
        private static readonly DependencyProperty TextPathMappingsProperty = DependencyProperty.Register(
            "TextPathMappings", typeof(IntellisenseTextBoxTextPathMappingCollection), typeof(IntellisenseTextBox),
            new PropertyMetadata
            {
                PropertyChangedCallback =
                    (d, e) => ((IntellisenseTextBox)d).TextPathMappingsPropertyChanged()
            });

        public IntellisenseTextBoxTextPathMappingCollection TextPathMappings
        {
            get { return (IntellisenseTextBoxTextPathMappingCollection)GetValue(TextPathMappingsProperty); }
            set { SetValue(TextPathMappingsProperty, value); }
        }

        private void TextPathMappingsPropertyChanged()
        {
            ProcessTextPathChange();
        }
        #endregion
        #endregion
        #region Private Fields

        private readonly PopupAdorner _popup;
        /// <summary>
        /// Per item, one binding for each matching mapping in mapping order, or one TextPath
        /// binding when no mapping matched. Items with neither have no entry and are filtered out.
        /// Items that are equal share one key, so their bindings pile into one list.
        /// </summary>
        private readonly Dictionary<object, List<CodeBinding>> _textPathCodeBindingsByItem = new Dictionary<object, List<CodeBinding>>();
        /// <summary>
        /// Non-null copy of ItemsSource. UpdateViewSource may replace it with a reordered
        /// collection when mappings are set.
        /// </summary>
        private ObservableCollection<object> _items;
        private readonly ListBox _listBox;
        /// <summary>
        /// Null until UpdateViewSource runs; Refresh checks it to choose between building and
        /// refreshing the view.
        /// </summary>
        private CollectionViewSource _listBoxCvs;
        /// <summary>
        /// Debounce timer. Each text change restarts it, so the popup opens or closes only after
        /// typing pauses.
        /// </summary>
        private readonly DispatcherTimer _refreshDelayTimer;
        /// <summary>
        /// Set on a plain left press in the list and cleared on release or ClosePopup. While set,
        /// SetTextBoxText overwrites the text outright.
        /// </summary>
        private bool _isMouseDownInListBox;
        private object _bestMatchItem;
        /// <summary>
        /// Text value that made _bestMatchItem the best match. TryToMatchItem compares the next
        /// candidate against it.
        /// </summary>
        private string _bestMatchItemTextValue;
        private Window _rootWindow;
        /// <summary>
        /// Set on every key press in the box and cleared by Backspace. It enables completion of the
        /// typed prefix in SetTextBoxText.
        /// </summary>
        private bool _selectMatchedText;
        private bool _raiseUpdateSource;
        /// <summary>
        /// SetTextBoxText never writes this exact text in its mouse and keyboard-focus branches.
        /// </summary>
        private string _userEntered = "User Entered";
        #endregion

        #region Constructors
        public IntellisenseTextBox()
        {
            // This assignment runs ProcessTextPathChange before _popup exists, hence the null
            // check there. UpdateTextPathBindings returns at once because _items is still null.
            TextPathMappings = new IntellisenseTextBoxTextPathMappingCollection();

            // Example: edits at 0, 100 and 150 ms restart the timer each time, so the tick fires
            // once at about 350 ms.
            _refreshDelayTimer = new DispatcherTimer(DispatcherPriority.Render) { Interval = TimeSpan.FromMilliseconds(200) };
            _refreshDelayTimer.Tick += RefreshDelayTimer_Tick;

            TextChanged += TextBox_TextChanged;
            LostFocus += TextBox_LostFocus;
            PreviewKeyDown += TextBox_PreviewKeyDown;
            PreviewMouseLeftButtonDown += TextBox_PreviewMouseLeftButtonDown;

            // The list lives inside the popup, not in this box's template, so its handlers and
            // bindings are wired here.
            _listBox = new ListBox { IsTextSearchEnabled = true };
            _listBox.SetBinding(ItemTemplateProperty, new System.Windows.Data.Binding { Source = this, Path = new PropertyPath(ItemTemplateProperty) });
            _listBox.SetBinding(ItemTemplateSelectorProperty, new System.Windows.Data.Binding { Source = this, Path = new PropertyPath(ItemTemplateSelectorProperty) });
            ScrollViewer.SetHorizontalScrollBarVisibility(_listBox, ScrollBarVisibility.Disabled);
            _listBox.PreviewKeyDown += ListBox_PreviewKeyDown;
            _listBox.PreviewMouseLeftButtonDown += List_PreviewMouseLeftButtonDown;
            _listBox.PreviewMouseLeftButtonUp += List_PreviewMouseLeftButtonUp;
            // Application.FindResource throws when the key is missing, so the application
            // resources must define both style keys before a box is constructed.
            _listBox.ItemContainerStyle = Application.Current.FindResource("AM22_IntellisenseDropDownListBoxItemStyle") as Style;
            _listBox.SelectionChanged += ListBox_SelectionChanged;

            var border = new Border { Style = Application.Current.FindResource("AM22_IntellisenseDropDownBorderStyle") as Style };

            _popup = new PopupAdorner(this, border, new Vector(0, 29));
            // Keeps the popup at least as wide as the box as it resizes.
            _popup.SetBinding(MinWidthProperty, new System.Windows.Data.Binding { Source = this, Path = new PropertyPath(ActualWidthProperty) });

            border.Child = _listBox;

            Loaded += IntellisenseTextBox_Loaded;
            Unloaded += IntellisenseTextBox_OnUnloaded;
        }
        #endregion

        #region Event Handlers
        private void IntellisenseTextBox_Loaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Runs once per load. Unloaded attaches it again for the next load.
            Loaded -= IntellisenseTextBox_Loaded;
            // Builds the filtered view once the control is in the tree, even if the items arrived
            // earlier.
            UpdateViewSource();

            _rootWindow = this.FindVisualParent<Window>();
            // The handler is attached to the window on every load and detached on unload, so the
            // window does not keep calling into an unloaded box.
            _rootWindow.PreviewMouseDown += RootWindowOnPreviewMouseDown;
        }

        private void IntellisenseTextBox_OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (_rootWindow != null)
            {
                _rootWindow.PreviewMouseDown -= RootWindowOnPreviewMouseDown;
            }
            Loaded += IntellisenseTextBox_Loaded;
        }

        private void RootWindowOnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Presses on the box or inside the popup are left to their own handlers, so clicking a
            // list item does not close the popup first.
            if (IsMouseOver || _popup.IsMouseOver)
            {
                return;
            }

            var window = (Window)sender;
            var position = Mouse.GetPosition(window);
            var hitTestResult = window.HitTestIgnoreInvisible(position);

            // A hit test that finds nothing leaves the popup open.
            if (hitTestResult?.VisualHit != null && !hitTestResult.VisualHit.Equals(_popup))
            {
                // user clicked outside our control, close popup
                ClosePopup();
            }
        }
        #endregion

        #region Methods
        #region TextPath Methods
        private void ProcessTextPathChange()
        {
            UpdateTextPathBindings();

            // The view is rebuilt only while the popup is showing; otherwise the new bindings wait
            // for the next rebuild.
            if (_popup != null && _popup.IsOpen)
            {
                UpdateViewSource();
            }
        }

        private void UpdateTextPathBindings()
        {
            // The map is cleared before the early return, so null items leave no stale bindings
            // behind.
            _textPathCodeBindingsByItem.Clear();

            if (_items == null)
            {
                return;
            }

            foreach (object item in _items)
            {
                CodeBinding binding;

                List<IntellisenseTextBoxTextPathMapping> mappings = null;
                if (TextPathMappings != null && TextPathMappings.Count > 0)
                {
                    // A mapping applies when its DataType equals the item's runtime type exactly,
                    // or when ImplementsInterface reports that type implements it. Mappings for
                    // base classes are not matched.
                    mappings = TextPathMappings.Where(x => x.DataType == item.GetType() || item.GetType().ImplementsInterface(x.DataType)).ToList();
                    foreach (var dataTypePath in mappings)
                    {
                        binding = new CodeBinding(item, dataTypePath.Path, BindingMode.OneWay);
                        // A list is created on the item's first binding only, so items without any
                        // binding get no entry at all.
                        if (!_textPathCodeBindingsByItem.TryGetValue(item, out var list))
                        {
                            list = new List<CodeBinding>();
                            _textPathCodeBindingsByItem[item] = list;
                        }
                        _textPathCodeBindingsByItem[item].Add(binding);
                    }
                }

                // TextPath is a fallback, used only for items that no mapping matched.
                if (mappings is null || !mappings.Any())
                {
                    if (TextPath != null)
                    {
                        binding = new CodeBinding(item, TextPath, BindingMode.OneWay);
                        if (!_textPathCodeBindingsByItem.TryGetValue(item, out var list))
                        {
                            list = new List<CodeBinding>();
                            _textPathCodeBindingsByItem[item] = list;
                        }
                        _textPathCodeBindingsByItem[item].Add(binding);
                    }
                }
            }
        }
        #endregion

        #region View Source Methods
        private void UpdateViewSource()
        {
            #region Local Methods
            // Every branch goes through this, so the view always filters through ListBox_Filter
            // against the current _items.
            void CreateCvs()
            {
                _listBoxCvs = new CollectionViewSource { Source = _items };
                _listBoxCvs.Filter += ListBox_Filter;
            }
            #endregion

            if (_items == null)
            {
                _listBoxCvs = null;
                return;
            }

            // With mappings, items are grouped by runtime type and each group is sorted by its
            // first binding's value. The groups are appended one after another, and _items is
            // replaced with the result.
            if (TextPathMappings != null && TextPathMappings.Count > 0)
            {
                var itemsByDataType = new Dictionary<Type, List<object>>();
                foreach (var item in _items)
                {
                    // Example: items A1, B1, A2 of types A and B give groups {A: A1, A2} and {B:
                    // B1}.
                    if (!itemsByDataType.TryGetValue(item.GetType(), out var list))
                    {
                        itemsByDataType[item.GetType()] = list = new List<object>();
                    }

                    list.Add(item);
                }

                var resultItems = new ObservableCollection<object>();
                foreach (var list in itemsByDataType.Values)
                {
                    resultItems.AddRange(list.OrderBy(item =>
                    {
                        if (_textPathCodeBindingsByItem.TryGetValue(item, out var bindings))
                        {
                            // Only the first binding orders an item, even when more than one
                            // mapping matched it.
                            return bindings[0].Value;
                        }

                        // An item without bindings sorts with an empty string key.
                        return "";
                    }));
                }

                _items = resultItems;
                // Items gets a new wrapper because _items is now a different collection. Consumers
                // bound to Items see the reordered list.
                Items = new ReadOnlyObservableCollection<object>(resultItems);
                CreateCvs();
            }
            else if (TextPath != null)
            {
                CreateCvs();

                // The sort uses the raw property path on the items, not the CodeBinding values.
                _listBoxCvs.SortDescriptions.Add(new SortDescription(TextPath.Path, ListSortDirection.Ascending));
            }
            else
            {
                CreateCvs();
            }

            // Binding to the CollectionViewSource hands the list its View, so later View.Refresh
            // calls re-filter what the list shows.
            _listBox.SetBinding(ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding { Source = _listBoxCvs });
            // No filter pass runs here to reset the best match, so it carries over from the last
            // pass that set one.
            UpdateSelectedItemFromBestMatch();
        }

        private void ListBox_Filter(object sender, FilterEventArgs e)
        {
            e.Accepted = IsItemIncluded(e.Item);
        }

        private bool IsItemIncluded(object item)
        {
            // Input is trimmed, so "  ap " matches "Apple" the same as "ap".
            var currentText = GetTextBoxText();

            string itemTextValue;

            _textPathCodeBindingsByItem.TryGetValue(item, out List<CodeBinding> bindings);
            if (bindings is null)
            {
                // Items with no binding entry are never shown, including every item when neither
                // TextPath nor a matching mapping exists.
                return false;
            }

            bool isMatch = false;
            if (!bindings.Any())
            {
                itemTextValue = item.ToString();
                isMatch = TryToMatchItem(item, itemTextValue, currentText);
            }
            else
            {
                //Only need to match against 1 case insensitive, so if 1 comparison succeeds, then continue to the next item
                foreach (var binding in bindings)
                {
                    // Binding values are cast to string, so every mapped or TextPath value must be
                    // a string or null.
                    itemTextValue = (string)binding.Value;
                    isMatch = TryToMatchItem(item, itemTextValue, currentText);
                    if (isMatch)
                    {
                        break;
                    }
                }
            }

            return isMatch;
        }

        private bool TryToMatchItem(object item, string itemTextValue, string currentText)
        {
            // A substring match under the current culture, ignoring case. Example: "pp" matches
            // "Apple"; an empty input matches every non-null value.
            var isMatch = itemTextValue.IndexOf(currentText, StringComparison.CurrentCultureIgnoreCase) >= 0;
            if (isMatch)
            {
                var bestMatch = false;
                // The first matching item in a pass becomes the best match, because RefreshList
                // cleared the previous one.
                if (_bestMatchItem == null)
                {
                    bestMatch = true;
                }
                else
                {
                    // if the previous match doesn't contain the current text but this item does,
                    //     this item is a better match
                    if ((_bestMatchItemTextValue.IndexOf(currentText, StringComparison.OrdinalIgnoreCase) < 0) && (itemTextValue.IndexOf(currentText, StringComparison.OrdinalIgnoreCase) >= 0))
                    {
                        bestMatch = true;
                    }
                }

                // A later match replaces the best only when the previous best text no longer
                // contains the input. Example: best "Grape" from "gr" stays best for "ap", while
                // "Apple" replaces it for "ppl".
                if (bestMatch)
                {
                    _bestMatchItem = item;
                    _bestMatchItemTextValue = itemTextValue;
                    BestMatchItem = _bestMatchItem;
                }
            }

            return isMatch;
        }

        private void ProcessTextChange()
        {
            // Pushes the text to its binding on every keystroke. Without a binding on Text,
            // GetBindingExpression returns null and nothing is pushed.
            UpdateSource();
            // Stop then Start restarts the full interval, so the tick measures from the latest
            // edit.
            _refreshDelayTimer.Stop();
            _refreshDelayTimer.Start();
        }

        private void UpdateSource()
        {
            GetBindingExpression(TextProperty)?.UpdateSource();
        }

        private void RefreshDelayTimer_Tick(object sender, EventArgs eventArgs)
        {
            // The timer is stopped on its first tick, so each pause in typing opens or closes the
            // popup once.
            _refreshDelayTimer.Stop();
            ProcessRefreshDelayTimerExpired();
        }

        private void ProcessRefreshDelayTimerExpired()
        {
            // Untrimmed Text is checked here, so whitespace-only input still opens the popup.
            if (string.IsNullOrEmpty(Text))
            {
                ClosePopup();
                return;
            }

            OpenPopup();
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Invokes the <see cref="IntellisenseTextBox"/> to refresh the ListBox based on the current filter results.
        /// </summary>
        public void Refresh()
        {
            // With no view yet, the view is built, which runs the filter. Otherwise the existing
            // view is re-filtered.
            if (_listBoxCvs == null)
            {
                UpdateViewSource();
                return;
            }

            RefreshList();
        }
        #endregion

        #region Private Methods

        private void OpenPopup()
        {
            if (!CanPopUp)
            {
                return;
            }

            // The popup never opens empty. The list may still be collapsed inside it when no item
            // matched.
            if (_items == null || _items.Count == 0)
            {
                return;
            }

            // The previous override cursor is restored in finally, so a throwing Show cannot leave
            // the wait cursor set.
            var cursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                _popup.Show();
            }
            finally
            {
                Mouse.OverrideCursor = cursor;
            }
        }

        private void ClosePopup()
        {
            var cursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;

            try
            {
                _popup.Hide();
            }
            finally
            {
                Mouse.OverrideCursor = cursor;
            }
            // A press that began in the list no longer counts once the popup is closed, so a later
            // release there does nothing.
            _isMouseDownInListBox = false;
        }

        private void RefreshList()
        {
            var cursor = Mouse.OverrideCursor;

            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                // The best match is cleared before the refresh so the filter pass picks a new best
                // from scratch, in the order the view filters items.
                _bestMatchItem = null;
                _bestMatchItemTextValue = null;
                BestMatchItem = _bestMatchItem;

                if (_listBoxCvs != null)
                {
                    _listBoxCvs.View.Refresh();

                    // Run only when a view exists; with no view the selection and list visibility
                    // keep their previous state.
                    UpdateSelectedItemFromBestMatch();
                }
            }
            finally
            {
                Mouse.OverrideCursor = cursor;
            }
        }

        private void UpdateSelectedItemFromBestMatch()
        {
            // A null best match clears the list selection, which raises SelectionChanged with no
            // added items, so SelectedItem keeps its old value.
            _listBox.SelectedItem = _bestMatchItem;
            if (_listBox.SelectedItem != null)
            {
                var lbi = GetOrGenerateListBoxItem(_listBox.SelectedItem);
                lbi?.BringIntoView();
            }

            if (_bestMatchItem == null)
            {
                // With no best match the list is collapsed, leaving the popup border without
                // visible rows.
                _listBox.Visibility = Visibility.Collapsed;
            }
            else
            {
                _listBox.Visibility = Visibility.Visible;
            }
        }

        private ListBoxItem GetOrGenerateListBoxItem(object item)
        {
            // With virtualization, the selected item may have no container yet, so BringIntoView
            // and Focus would have nothing to act on.
            var listBoxItem = (ListBoxItem)_listBox.ItemContainerGenerator.ContainerFromItem(item);

            //this seems questionable, but ContainerGenerator.Status doesn't seem reliable here.  
            //It's not always Generated, and can also be GeneratingContainers
            if (listBoxItem == null && _listBox.ItemContainerGenerator.Status == GeneratorStatus.NotStarted)
            {
                IItemContainerGenerator generator = _listBox.ItemContainerGenerator;
                // Position -1 makes the generator start before the first item, so GenerateNext
                // walks forward from index 0.
                var genStartPos = generator.GeneratorPositionFromIndex(-1);

                using (generator.StartAt(genStartPos, GeneratorDirection.Forward))
                {
                    // The loop runs _items.Count times and prepares each newly realized container
                    // before the lookup below.
                    for (var i = 0; i < _items.Count; i++)
                    {
                        bool newlyRealized;
                        listBoxItem = (ListBoxItem)generator.GenerateNext(out newlyRealized);
                        if (newlyRealized)
                        {
                            generator.PrepareItemContainer(listBoxItem);
                        }
                    }
                }
            }

            listBoxItem = (ListBoxItem)_listBox.ItemContainerGenerator.ContainerFromItem(item);
            return listBoxItem;
        }
        #endregion
        #endregion

        #region Event Handlers
        #region ListBox Event Handlers
        private void ListBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                    // Closes the popup and selects all the box text without raising ItemSelected.
                    // The box takes focus only when the list has a selection.
                    ProcessSelectedItem(false, handle: true);
                    e.Handled = true;
                    break;

                case Key.Escape:
                    // Focus goes back to the box before closing, so the popup never holds focus
                    // once it is hidden.
                    Focus();
                    ClosePopup();
                    e.Handled = true;
                    break;
            }
        }

        private void List_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // don't do anything when modifier keys are pressed
            if (Keyboard.Modifiers != ModifierKeys.None)
            {
                return;
            }

            // The flag is still set while the list's own press handling selects the clicked item.
            // SelectionChanged then writes that item's text through SetTextBoxText's first branch.
            // This call uses the selection current before the click.
            _isMouseDownInListBox = true;
            SetTextFromTextPathBindings();
        }

        private void List_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // don't do anything when modifier keys are pressed
            if (Keyboard.Modifiers != ModifierKeys.None)
            {
                return;
            }

            if (!_isMouseDownInListBox)
            {
                return;
            }

            // The flag is cleared first, so a release that finds no item still ends the click.
            _isMouseDownInListBox = false;

            // if user is selecting by mouse
            for (var step = 0; step < 2; step++)
            {
                ListBoxItem selectedListBoxItem = null;

                if (step == 0)
                {
                    // The first attempt walks up from the element that got the release.
                    selectedListBoxItem = e.OriginalSource.FindVisualParent<ListBoxItem>();
                }
                else if (step == 1)
                {
                    // The second attempt hit-tests the pointer position inside the list, for
                    // releases whose source is not under a list item.
                    var hitTestResult = VisualTreeHelper.HitTest(_listBox, e.MouseDevice.GetPosition(_listBox));

                    if (hitTestResult?.VisualHit != null)
                    {
                        selectedListBoxItem = hitTestResult.VisualHit.FindVisualParent<ListBoxItem>();
                    }
                }

                // Items from a list nested inside an item template are ignored. Only rows of this
                // popup's list count.
                if (selectedListBoxItem != null && selectedListBoxItem.FindVisualParent<ListBox>() == _listBox)
                {
                    selectedListBoxItem.IsSelected = true;

                    // Closes the popup and raises ItemSelected. It then focuses the box and
                    // selects all text, because handle is true.
                    ProcessSelectedItem(true, handle: true);

                    e.Handled = true;
                    break;
                }
            }
        }
        #endregion

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only additions count, so a removal-only change leaves SelectedItem and the text
            // untouched.
            if (e.AddedItems.Count > 0)
            {
                SelectedItem = e.AddedItems[0];
                SetTextFromTextPathBindings();
            }
        }

        private void SetTextFromTextPathBindings()
        {
            // Dictionary lookup throws on a null key, so this relies on SelectedItem having been
            // set from a list selection.
            _textPathCodeBindingsByItem.TryGetValue(SelectedItem, out var bindings);
            if (bindings != null)
            {
                foreach (CodeBinding binding in bindings)
                {
                    // Writes the first binding value that differs from the text, ignoring case.
                    // Example: values "NY" and "New York" with text "ny" give "New York"; with
                    // text "New York" they give "NY".
                    if (!Text.Equals((string)binding.Value, StringComparison.CurrentCultureIgnoreCase))
                    {
                        SetTextBoxText((string)binding.Value);
                        break;
                    }
                }
            }
        }
        
        private bool ProcessSelectedItem(bool raiseEvents = true, bool closePopup = true, bool handle = true)
        {
            // The text is pushed to its binding before any event, so handlers read the committed
            // value.
            UpdateSource();

            bool handled = false;
            if (_listBox.SelectedItem != null)
            {
                if (closePopup)
                {
                    ClosePopup();
                }

                if (raiseEvents)
                {
                    RaiseEvent(new RoutedEventArgs(ItemSelectedEvent));
                }

                if (handle)
                {
                    handled = true;
                }
            }
            else if (raiseEvents)
            {
                var args = new RoutedEventArgs(TextCommittedEvent);
                RaiseEvent(args);

                // The result follows what the TextCommitted handlers decided, not the handle
                // argument.
                handled = args.Handled;
            }

            if (handled)
            {
                Focus();
                // SelectAll is queued on the dispatcher rather than called at once, so it runs
                // after the current input has been processed.
                Dispatcher.BeginInvoke(new Action(SelectAll));
            }

            return handled;
        }

        private string GetTextBoxText()
        {
            return Text.Trim();
        }

        private void SetTextBoxText(string newText)
        {
            // Unhooking TextChanged keeps programmatic edits from pushing the text or restarting
            // the debounce timer. The finally block re-attaches it even if an assignment throws.
            TextChanged -= TextBox_TextChanged;
            try
            {
                // A click in the list replaces the text outright.
                if (_isMouseDownInListBox && !newText.Equals(_userEntered))
                {
                    Text = newText;
                }
                else if (_selectMatchedText && newText.StartsWith(Text, StringComparison.CurrentCultureIgnoreCase))
                {
                    // Completion. Example: text "ap" with the caret at 2 and value "Apple" give
                    // typed "ap" and suggestion "ple". The text becomes "apple", the caret stays
                    // at 2 and "ple" is selected, so the next keystroke overwrites it.
                    var storeCursor = CaretIndex;

                    if (CaretIndex < Text.Length)
                    {
                        storeCursor = Text.Length;
                    }

                    var typed = Text.Substring(0, CaretIndex);
                    var sugg = newText.Substring(CaretIndex);

                    Text = typed + sugg;
                   
                    CaretIndex = storeCursor;

                    Select(CaretIndex, sugg.Length);
                }
                else
                {
                    // With neither a click nor a matching prefix, the text changes only while the
                    // list holds keyboard focus, as after arrow navigation.
                    if (_listBox.IsKeyboardFocusWithin && !newText.Equals(_userEntered))
                    {
                        Text = newText;
                        Select(0, Text.Length);
                        CaretIndex = Text.Length;
                    }
                }
            }
            finally
            {
                TextChanged += TextBox_TextChanged;
            }
        }

        /// <summary>
        /// Moves the caret to the end and clears the selection only when it sits exactly one
        /// character before the end.
        /// </summary>
        private void SetCursorToEnd()
        {
            if (CaretIndex == Text.Length - 1)
            {
                CaretIndex = Text.Length;
                Select(CaretIndex, 0);
            }
        }

        #region TextBox Event Handlers
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ProcessTextChange();
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // The check is queued at Render priority, so it sees where focus ended up. Focus
            // moving into the popup's list keeps the popup open.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (_popup.IsOpen && !IsKeyboardFocusWithin && !_popup.IsKeyboardFocusWithin)
                {
                    ClosePopup();
                }
            }), DispatcherPriority.Render);
        }

        private void TextBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking back into a focused box that has text reopens a closed popup without
            // waiting for the timer.
            if (IsFocused && !string.IsNullOrEmpty(GetTextBoxText()) && !_popup.IsOpen)
            {
                OpenPopup();
            }
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Any key re-enables completion; only Backspace, handled below, turns it off for that
            // edit.
            _selectMatchedText = true;

            // Ctrl+Enter commits through ProcessSelectedItem with events raised. It is handled so
            // the plain Enter case below does not also run.
            if (Keyboard.Modifiers == ModifierKeys.Control && Keyboard.IsKeyDown(Key.Return))
            {
                ProcessSelectedItem();
                e.Handled = true;
                return;
            }            

            switch (e.Key)
            {
                case Key.Escape:
                    if (_popup.IsOpen)
                    {
                        ClosePopup();
                    }
                    break;

                case Key.Enter:
                    // The text is pushed even when the popup is closed. The key is left unhandled,
                    // so the TextBox still sees it.
                    UpdateSource();
                    if (_popup.IsOpen)
                    {
                        ClosePopup();
                    }
                    break;

                case Key.Tab:
                case Key.Up:
                case Key.Down:
                    {
                        // While the popup is open, these keys move focus into the list instead of
                        // moving the caret or leaving the box.
                        if (_popup.IsOpen)
                        {
                            if (_listBox.SelectedItem == null)
                            {

                                // With nothing selected, Down starts at the first row, while Up
                                // and Tab start at the last row.
                                if (e.Key == Key.Down)
                                {
                                    _listBox.SelectedItem = _listBox.Items.Count > 0 ? _listBox.Items[0] : null;
                                }
                                else
                                {
                                    _listBox.SelectedItem = _listBox.Items.Count > 0
                                        ? _listBox.Items[_listBox.Items.Count - 1]
                                        : null;
                                }
                            }

                            ListBoxItem listBoxItem = null;
                            if (_listBox.SelectedItem != null)
                            {
                                listBoxItem = GetOrGenerateListBoxItem(_listBox.SelectedItem);
                            }

                            if (listBoxItem != null)
                            {
                                listBoxItem.BringIntoView();
                                // Giving the row keyboard focus lets SetTextBoxText's list-focus
                                // branch replace the text with the item's value.
                                listBoxItem.Focus();
                                SetTextFromTextPathBindings();
                            }
                            else
                            {
                                // If no container could be found, focus goes to the list itself so
                                // its own keyboard navigation takes over.
                                _listBox.Focus();
                            }

                            e.Handled = true;
                        }
                    }
                    break;

                case Key.Space:
                    if (Keyboard.Modifiers == ModifierKeys.Control)
                    {
                        // If ctrl-space, open the popup immediately.
                        if (_refreshDelayTimer.IsEnabled)
                        {
                            // Stopping the pending timer keeps a later tick from reopening the
                            // popup or closing it on empty text.
                            _refreshDelayTimer.Stop();
                        }
                        OpenPopup();
                        e.Handled = true;
                    }
                    break;

                case Key.Back:
                    // Without completion, deleting characters does not immediately re-append the
                    // suggested remainder.
                    _selectMatchedText = false;
                    break;
            }
        }
        #endregion
        #endregion
    }
}
