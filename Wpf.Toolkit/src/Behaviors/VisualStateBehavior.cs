/*
 * Tracks press, focus, hover, selection, enablement and visibility of the attached element as
 * Boolean dependency properties. On each change it passes a prefixed state name such as
 * "VisualStateBehavior_IsPressed" to the element's SetVisualState extension. Mouse and
 * keyboard-focus handlers are subscribed on attach or load only while IsEnabled and IsVisible are
 * both true. Unloading, detaching or clearing either flag unsubscribes them and resets hover,
 * focus and press. A left press captures the mouse and sets IsPressed; the release clears it and
 * raises the bubbling Clicked event if the pointer is still over the element or a visual
 * descendant.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Controls;
using Wpf.Toolkit.Extensions;

namespace Wpf.Toolkit.Behaviors {
	// ========================================================

	sealed public class VisualStateBehavior : Behavior<FrameworkElement> {
		// ========================================================

		public static void Initialize () {
			// Reading a static field runs the type's static initializers, so the routed event and
			// the property registrations exist before any XAML or code uses them.
			Console.WriteLine("VisualStateBehavior.ClickedEvent.Name= {0}",ClickedEvent.Name);
		}

		// ========================================================
		#region VisualState logic

		#region Public Events

		public event RoutedEventHandler Clicked {
			// Handlers are stored on the associated element rather than on the behavior, so
			// subscribing before attachment dereferences a null AssociatedObject.
			add { AssociatedObject.AddHandler(ClickedEvent,value); }
			remove { AssociatedObject.RemoveHandler(ClickedEvent,value); }
		}

		#endregion

		#region Private Methods
		
		private void RaiseClicked () {
			// The associated element is the source, so listeners further up the tree see it as
			// e.Source rather than the behavior.
			var args = new RoutedEventArgs(ClickedEvent,AssociatedObject);
			
			// ClickedEvent is registered with RoutingStrategy.Bubble, so the event travels from
			// the element up through its ancestors.
			AssociatedObject.RaiseEvent(args);
		}
		
		#endregion

		// ========================================================
		// ========================================================

		#region IsPressed property & methods

		public static DependencyProperty IsPressedProperty { get { return IsPressedPropertyKey.DependencyProperty; } }
		/// <summary>
		/// The setter writes through the private key because the property is registered read-only;
		/// outside code can read the value but cannot set it.
		/// </summary>
		public static Boolean GetIsPressed ( DependencyObject e ) { return (Boolean)e.GetValue(IsPressedProperty); }
		public static void SetIsPressed ( DependencyObject e , Boolean v ) { e.SetValue(IsPressedPropertyKey,v); }
		
		public Boolean IsPressed {
			get { return GetIsPressed(this); }
			set { SetIsPressed(this,value); }
		}
		
		/// <summary>
		/// This static callback is shared by every instance. It forwards the change only when the
		/// owner is a VisualStateBehavior and the new value is non-null.
		/// </summary>
		private static void OnIsPressedChanged ( DependencyObject o , DependencyPropertyChangedEventArgs e ) {
			var control = o as VisualStateBehavior;
			if (control == null) return;
			var newValue = e.NewValue;
			if (newValue == null) return;
			control.OnIsPressedChanged((Boolean)newValue);
		}
		
		/// <summary>
		/// Maps true to "VisualStateBehavior_IsPressed" and false to
		/// "VisualStateBehavior_IsReleased". Before attachment nothing is applied; InitializeStates
		/// replays the value once the element loads.
		/// </summary>
		private void OnIsPressedChanged ( Boolean value ) {
			if (AssociatedObject != null)
				AssociatedObject.SetVisualState(GetVisualStateName(value ? "IsPressed" : "IsReleased"));
		}

		#endregion

		// === === === === === === === === === === === === ===

		#region IsFocused property & methods

		public static DependencyProperty IsFocusedProperty { get { return IsFocusedPropertyKey.DependencyProperty; } }
		public static Boolean GetIsFocused ( DependencyObject e ) { return (Boolean)e.GetValue(IsFocusedProperty); }
		public static void SetIsFocused ( DependencyObject e , Boolean v ) { e.SetValue(IsFocusedPropertyKey,v); }
		
		public Boolean IsFocused {
			get { return GetIsFocused(this); }
			set { SetIsFocused(this,value); }
		}
		
		private static void OnIsFocusedChanged ( DependencyObject o , DependencyPropertyChangedEventArgs e ) {
			var control = o as VisualStateBehavior;
			if (control == null) return;
			var newValue = e.NewValue;
			if (newValue == null) return;
			control.OnIsFocusedChanged((Boolean)newValue);
		}
		
		/// <summary>
		/// Same pattern as the pressed state, mapping to "IsFocused" or "IsUnfocused" after the
		/// prefix.
		/// </summary>
		private void OnIsFocusedChanged ( Boolean value ) {
			if (AssociatedObject != null)
				AssociatedObject.SetVisualState(GetVisualStateName(value ? "IsFocused" : "IsUnfocused"));
		}

		#endregion

		// === === === === === === === === === === === === ===

		#region IsHovering property & methods

		public static DependencyProperty IsHoveringProperty { get { return IsHoveringPropertyKey.DependencyProperty; } }
		public static Boolean GetIsHovering ( DependencyObject e ) { return (Boolean)e.GetValue(IsHoveringProperty); }
		public static void SetIsHovering ( DependencyObject e , Boolean v ) { e.SetValue(IsHoveringPropertyKey,v); }
		
		public Boolean IsHovering {
			get { return GetIsHovering(this); }
			set { SetIsHovering(this,value); }
		}
		
		private static void OnIsHoveringChanged ( DependencyObject o , DependencyPropertyChangedEventArgs e ) {
			var control = o as VisualStateBehavior;
			if (control == null) return;
			var newValue = e.NewValue;
			if (newValue == null) return;
			control.OnIsHoveringChanged((Boolean)newValue);
		}
		
		/// <summary>
		/// Hover maps to "IsHovering" or "IsNotHovering"; the value is driven by the mouse enter
		/// and leave handlers.
		/// </summary>
		private void OnIsHoveringChanged ( Boolean value ) {
			if (AssociatedObject != null)
				AssociatedObject.SetVisualState(GetVisualStateName(value ? "IsHovering" : "IsNotHovering"));
		}

		#endregion

		// === === === === === === === === === === === === ===

		#region IsSelected property & methods

		public static Boolean GetIsSelected ( DependencyObject e ) { return (Boolean)e.GetValue(IsSelectedProperty); }
		public static void SetIsSelected ( DependencyObject e , Boolean v ) { e.SetValue(IsSelectedProperty,v); }
		/// <summary>
		/// Unlike the pressed, focused and hovering keys, this is an ordinary writable property, so
		/// bindings and setters from outside drive the selected state.
		/// </summary>
		public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected",typeof(Boolean),typeof(VisualStateBehavior),new FrameworkPropertyMetadata(false,OnIsSelectedChanged));
		
		public Boolean IsSelected {
			get { return GetIsSelected(this); }
			set { SetIsSelected(this,value); }
		}
		
		private static void OnIsSelectedChanged ( DependencyObject o , DependencyPropertyChangedEventArgs e ) {
			var control = o as VisualStateBehavior;
			if (control == null) return;
			var newValue = e.NewValue;
			if (newValue == null) return;
			control.OnIsSelectedChanged((Boolean)newValue);
		}
		
		private void OnIsSelectedChanged ( Boolean value ) {
			if (AssociatedObject != null)
				AssociatedObject.SetVisualState(GetVisualStateName(value ? "IsSelected" : "IsUnselected"));
		}

		#endregion

		// === === === === === === === === === === === === ===

		#region IsEnabled property & methods

		public static Boolean GetIsEnabled ( DependencyObject e ) { return (Boolean)e.GetValue(IsEnabledProperty); }
		public static void SetIsEnabled ( DependencyObject e , Boolean v ) { e.SetValue(IsEnabledProperty,v); }
		/// <summary>
		/// Defaults to true, so a behavior whose IsEnabled is never set wires its input handlers
		/// when attached.
		/// </summary>
		public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register("IsEnabled",typeof(Boolean),typeof(VisualStateBehavior),new FrameworkPropertyMetadata(true,OnIsEnabledChanged));
		
		public Boolean IsEnabled {
			get { return GetIsEnabled(this); }
			set { SetIsEnabled(this,value); }
		}
		
		private static void OnIsEnabledChanged ( DependencyObject o , DependencyPropertyChangedEventArgs e ) {
			var control = o as VisualStateBehavior;
			if (control == null) return;
			var newValue = e.NewValue;
			if (newValue == null) return;
			control.OnIsEnabledChanged((Boolean)newValue);
		}
		
		/// <summary>
		/// Disabling unwires first. That resets hover, focus and press, each of which pushes its
		/// cleared state if it was set, and "IsDisabled" is applied after them.
		/// </summary>
		private void OnIsEnabledChanged ( Boolean value ) {
			if (AssociatedObject != null) {
				// WireUp does not consult IsVisible, so enabling wires handlers even while hidden.
				// The mouse-down, enter and leave handlers then ignore input by checking IsVisible
				// themselves.
				if (!value) UnWire();
				else        WireUp();
				AssociatedObject.SetVisualState(GetVisualStateName(value ? "IsEnabled" : "IsDisabled"));
			}
		}

		#endregion

		// === === === === === === === === === === === === ===

		#region IsVisible property & methods

		public static Boolean GetIsVisible ( DependencyObject e ) { return (Boolean)e.GetValue(IsVisibleProperty); }
		public static void SetIsVisible ( DependencyObject e , Boolean v ) { e.SetValue(IsVisibleProperty,v); }
		/// <summary>
		/// Defaults to true; together with IsEnabled it decides whether OnAttached and OnLoaded
		/// wire or unwire.
		/// </summary>
		public static readonly DependencyProperty IsVisibleProperty = DependencyProperty.Register("IsVisible",typeof(Boolean),typeof(VisualStateBehavior),new FrameworkPropertyMetadata(true,OnIsVisibleChanged));
		
		public Boolean IsVisible {
			get { return GetIsVisible(this); }
			set { SetIsVisible(this,value); }
		}
		
		private static void OnIsVisibleChanged ( DependencyObject o , DependencyPropertyChangedEventArgs e ) {
			var control = o as VisualStateBehavior;
			if (control == null) return;
			var newValue = e.NewValue;
			if (newValue == null) return;
			control.OnIsVisibleChanged((Boolean)newValue);
		}
		
		private void OnIsVisibleChanged ( Boolean value ) {
			// Uses the same wiring rule as IsEnabled, mapping to "IsVisible" or "IsHidden".
			if (AssociatedObject == null) return;
			if (!value) UnWire();
			else        WireUp();
			AssociatedObject.SetVisualState(GetVisualStateName(value ? "IsVisible" : "IsHidden"));
		}

		#endregion

		// === === === === === === === === === === === === ===

		#region IsEffectOnPressEnabled property & methods

		public static DependencyProperty IsEffectOnPressEnabledProperty { get { return IsEffectOnPressEnabledPropertyKey.DependencyProperty; } }
		public static Boolean GetIsEffectOnPressEnabled ( DependencyObject e ) { return (Boolean)e.GetValue(IsEffectOnPressEnabledProperty); }
		/// <summary>
		/// OnMouseDown reads this at each press to decide whether the shared drop shadow goes on
		/// the element.
		/// </summary>
		public static void SetIsEffectOnPressEnabled ( DependencyObject e , Boolean v ) { e.SetValue(IsEffectOnPressEnabledPropertyKey,v); }
		
		public Boolean IsEffectOnPressEnabled {
			get { return GetIsEffectOnPressEnabled(this); }
			set { SetIsEffectOnPressEnabled(this,value); }
		}
		
		private static void OnIsEffectOnPressEnabledChanged ( DependencyObject o , DependencyPropertyChangedEventArgs e ) {
			var control = o as VisualStateBehavior;
			if (control == null) return;
			var newValue = e.NewValue;
			if (newValue == null) return;
			control.OnIsEffectOnPressEnabledChanged((Boolean)newValue);
		}
		
		private void OnIsEffectOnPressEnabledChanged ( Boolean value ) {
		}

		#endregion

		// === === === === === === === === === === === === ===

		#region internal logic

		static readonly DropShadowEffect Effect = new DropShadowEffect {
			BlurRadius = 0, Color = Colors.LightGray,
			Direction = 0, ShadowDepth = 0, RenderingBias = RenderingBias.Performance, Opacity=0.25
		};

		Boolean _loaded = false;
		/// <summary>
		/// Set by WireUp and cleared by UnWire. Repeated calls from attach, load and property
		/// changes therefore add or remove each handler only once.
		/// </summary>
		Boolean _isWired = false;
		
		protected override void OnAttached () {
			// Loaded and Unloaded stay subscribed for the whole attachment so that input wiring
			// follows the element's lifetime, including unload and reload.
			AssociatedObject.Loaded   += OnLoaded;
			AssociatedObject.Unloaded += OnUnloaded;

			// When either flag is false, UnWire here only resets hover, focus and press, since
			// nothing has been wired yet.
			if (IsEnabled && IsVisible) WireUp();
			else                        UnWire();
			
			// An element that is already loaded will not raise Loaded for this attachment, so its
			// states are applied here directly.
			if (AssociatedObject.IsLoaded) InitializeStates();

			base.OnAttached();
		}
		
		/// <summary>
		/// Runs while AssociatedObject is still set, which lets UnWire remove the input handlers
		/// from the right element.
		/// </summary>
		protected override void OnDetaching () {
			AssociatedObject.Loaded   -= OnLoaded;
			AssociatedObject.Unloaded -= OnUnloaded;

			UnWire();
			
			base.OnDetaching();
		}
		
		/// <summary>
		/// Each load re-checks the flags and replays every state, because the preceding Unloaded
		/// unwired the handlers and cleared the pointer state.
		/// </summary>
		private void OnLoaded ( Object sender , RoutedEventArgs e ) {
			if (IsEnabled && IsVisible) WireUp();
			else                        UnWire();
			InitializeStates();
		}
		
		private void OnUnloaded ( Object sender , RoutedEventArgs e ) {
			UnWire();
		}
		
		/// <summary>
		/// For example, "IsHovering" becomes "VisualStateBehavior_IsHovering".
		/// </summary>
		private static String GetVisualStateName ( String state ) {
			return StatePrefix+state;
		}

		/// <summary>
		/// Pushes every current value through the instance change handlers, so the element's visual
		/// states match the properties even if those were set before attachment. Enabled and
		/// visible go last, so their wiring decision and state names are applied after the others.
		/// </summary>
		private void InitializeStates () {
			OnIsPressedChanged(IsPressed);
			OnIsFocusedChanged(IsFocused);
			OnIsHoveringChanged(IsHovering);
			OnIsSelectedChanged(IsSelected);
			OnIsEnabledChanged(IsEnabled);
			OnIsVisibleChanged(IsVisible);
		}

		const String StatePrefix = "VisualStateBehavior_";

		#endregion

		// === === === === === === === === === === === === ===

		#region WireUp / UnWire

		#region Public Events
		public static readonly RoutedEvent ClickedEvent =
			EventManager.RegisterRoutedEvent("Clicked",RoutingStrategy.Bubble,typeof(RoutedEventHandler),typeof(VisualStateBehavior));
		#endregion
		
		// === === === === === === === === === === === === ===

		#region IsPressed
		private static readonly DependencyPropertyKey IsPressedPropertyKey =
			DependencyProperty.RegisterAttachedReadOnly("IsPressed",typeof(Boolean),typeof(VisualStateExtension),
				new FrameworkPropertyMetadata(false,FrameworkPropertyMetadataOptions.Inherits | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,OnIsPressedChanged));
		#endregion

		// === === === === === === === === === === === === ===

		#region IsFocused

		private static readonly DependencyPropertyKey IsFocusedPropertyKey =
			DependencyProperty.RegisterAttachedReadOnly("IsFocused",typeof(Boolean),typeof(VisualStateExtension),
				new FrameworkPropertyMetadata(false,FrameworkPropertyMetadataOptions.Inherits | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,OnIsFocusedChanged));

		#endregion

		// === === === === === === === === === === === === ===

		#region IsHovering

		private static readonly DependencyPropertyKey IsHoveringPropertyKey =
			DependencyProperty.RegisterAttachedReadOnly("IsHovering",typeof(Boolean),typeof(VisualStateExtension),
				new FrameworkPropertyMetadata(false,FrameworkPropertyMetadataOptions.Inherits | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,OnIsHoveringChanged));
		#endregion

		// === === === === === === === === === === === === ===

		#region IsEffectOnPressEnabled

		private static readonly DependencyPropertyKey IsEffectOnPressEnabledPropertyKey =
			DependencyProperty.RegisterAttachedReadOnly("IsEffectOnPressEnabled",typeof(Boolean),typeof(VisualStateExtension),
				new FrameworkPropertyMetadata(false,FrameworkPropertyMetadataOptions.Inherits | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,OnIsEffectOnPressEnabledChanged));
		#endregion

		// === === === === === === === === === === === === ===

		private void WireUp () {
			// No element is present before attachment, so there is nothing to subscribe to yet.
			if (AssociatedObject == null) return;
			if (_isWired) return; else _isWired = true;
			
			AssociatedObject.MouseLeftButtonUp   += OnMouseUp;
			AssociatedObject.MouseLeftButtonDown += OnMouseDown;
			AssociatedObject.MouseEnter   += OnMouseEnter;
			AssociatedObject.MouseLeave   += OnMouseLeave;
			// Focus changes later add or remove the KeyUp handler, so key handling follows
			// keyboard focus within the element.
			AssociatedObject.IsKeyboardFocusWithinChanged += OnKeyboardFocusChanged;

			// If focus is already inside the element, no focus change will arrive to subscribe
			// KeyUp, so it is done now. Removing first keeps a single copy, since += would add a
			// second delegate.
			if (AssociatedObject.IsKeyboardFocusWithin) {
				AssociatedObject.KeyUp -= OnKeyPressed;
				AssociatedObject.KeyUp += OnKeyPressed;
			}
			else {
				AssociatedObject.KeyUp -= OnKeyPressed;
			}
		}
		
		private void UnWire () {
			
			// The reset happens before the attachment and wiring guards, so the visual state
			// returns to not hovering, unfocused and released even when nothing was wired.
			IsHovering = false;
			IsFocused = false;
			// This must run before IsPressed is cleared. It undoes the effect and mouse capture
			// that OnMouseDown set.
			if ((AssociatedObject != null) && IsPressed) {
				AssociatedObject.Effect = null;
				AssociatedObject.ReleaseMouseCapture();
			}
			IsPressed = false;
			
			if (AssociatedObject == null) return;
			if (!_isWired) return; else _isWired = false;
			
			AssociatedObject.MouseLeftButtonUp   -= OnMouseUp;
			AssociatedObject.MouseLeftButtonDown -= OnMouseDown;
			AssociatedObject.MouseEnter   -= OnMouseEnter;
			AssociatedObject.MouseLeave   -= OnMouseLeave;
			AssociatedObject.IsKeyboardFocusWithinChanged -= OnKeyboardFocusChanged;
			
			// KeyUp is removed unconditionally; removing a delegate that is not subscribed has no
			// effect.
			AssociatedObject.KeyUp -= OnKeyPressed;
		}

		private void OnKeyboardFocusChanged ( Object sender , DependencyPropertyChangedEventArgs e ) {
			// NewValue carries IsKeyboardFocusWithin. Changes are ignored while disabled or
			// hidden, leaving IsFocused as UnWire set it.
			if ((e.NewValue == null) || !IsEnabled || !IsVisible) return;
			var focused = (Boolean)e.NewValue;
			
			Console.WriteLine("VisualStateBehavior[{0}].OnKeyboardFocusChanged  focused= {1}",AssociatedObject.GetDebugName(),focused);
			
			IsFocused = focused;
			
			if (focused)
				AssociatedObject.KeyUp += OnKeyPressed;
			else
				AssociatedObject.KeyUp -= OnKeyPressed;
		}

		/// <summary>
		/// Key releases are only written to the console; they change no state.
		/// </summary>
		private void OnKeyPressed ( Object sender , KeyEventArgs e ) {
			Console.WriteLine("VisualStateBehavior[{0}].OnKeyPressed  key= {1}",AssociatedObject.GetDebugName(),e.Key);
		}

		private void OnMouseUp ( Object sender , MouseButtonEventArgs e ) {
			// Ignores releases that were not preceded by a press handled by this behavior.
			if (!((e != null) && (e.MouseDevice != null) && IsPressed)) return;
			AssociatedObject.Effect = null;
			IsPressed = false;
			
			// Capture is released before reading DirectlyOver so that it reports the element
			// actually under the pointer rather than the capturing one.
			e.MouseDevice.Capture(null);
			var elem = e.MouseDevice.DirectlyOver as UIElement;
			if (elem == null) return;

			// This counts as a click only when the element under the pointer is among the
			// associated element's visual descendants, as enumerated by
			// EnumerateVisualsBreadthFirst. For example, pressing on a button, dragging onto a
			// sibling and releasing raises no Clicked.
			var isReleased = AssociatedObject.EnumerateVisualsBreadthFirst<UIElement>().Any(x => Equals(x,elem));
			if (isReleased) RaiseClicked();
		}
		
		private void OnMouseDown ( Object sender , MouseButtonEventArgs e ) {
			if (!((e != null) && (e.MouseDevice != null) && IsEnabled) || !IsVisible) return;
			if (IsEffectOnPressEnabled)
				AssociatedObject.Effect = Effect;
			IsPressed = true;

			// Capturing makes the release arrive here even if the pointer has left the element, so
			// OnMouseUp can still clear IsPressed and remove the effect.
			e.MouseDevice.Capture(AssociatedObject);

		}
		
		private void OnMouseEnter ( Object sender , MouseEventArgs e ) {
			if (!((e != null) && (e.MouseDevice != null) && IsEnabled) || !IsVisible) return;
			// Enter and leave track hover only while enabled and visible; UnWire clears it
			// otherwise.
			IsHovering = true;
		}
		
		private void OnMouseLeave ( Object sender , MouseEventArgs e ) {
			if (!((e != null) && (e.MouseDevice != null) && IsEnabled) || !IsVisible) return;
			IsHovering = false;
		}
		#endregion

		#endregion
	}
}
