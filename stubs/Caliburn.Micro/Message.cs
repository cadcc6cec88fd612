// Stand-in for Caliburn.Micro: actions attached in XAML ("[Event X] = [Action M($eventArgs)]"),
// the trigger parser the toolkit replaces, and the context an action receives; written from
// what the parts call and their views attach.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Interactivity;
using System.Windows.Media;
using TriggerBase = System.Windows.Interactivity.TriggerBase;

namespace Caliburn.Micro
{
    /// <summary>
    /// What an action receives for $executionContext.
    /// </summary>
    public class ActionExecutionContext
    {
        public object EventArgs;
    }

    /// <summary>
    /// Message.Attach takes messages separated by ';', each "[Event X] = [Action M(p, ...)]" or
    /// just "[Action M]" for the element's Click.
    /// </summary>
    public static class Message
    {
        public static readonly DependencyProperty AttachProperty =
            DependencyProperty.RegisterAttached("Attach", typeof(string), typeof(Message), new PropertyMetadata(null, OnAttachChanged));

        public static string GetAttach(DependencyObject d)
        {
            return (string)d.GetValue(AttachProperty);
        }

        public static void SetAttach(DependencyObject d, string value)
        {
            d.SetValue(AttachProperty, value);
        }

        private static void OnAttachChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var triggers = Interaction.GetTriggers(d);
            foreach (var trigger in Parser.Parse(d, (string)e.NewValue))
                triggers.Add(trigger);
        }
    }

    public static class Parser
    {
        /// <summary>
        /// Makes the trigger for the bracketed text before '='; "[Event X]" gives an EventTrigger
        /// on X.
        /// </summary>
        public static Func<DependencyObject, string, TriggerBase> CreateTrigger = (target, triggerText) =>
        {
            var text = triggerText.Replace("[", string.Empty).Replace("]", string.Empty).Trim();
            if (!text.StartsWith("Event "))
                throw new FormatException("Unknown trigger: " + triggerText);
            return new System.Windows.Interactivity.EventTrigger { EventName = text.Substring("Event ".Length).Trim() };
        };

        internal static IEnumerable<TriggerBase> Parse(DependencyObject target, string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                yield break;

            foreach (var message in text.Split(';').Where(x => !string.IsNullOrWhiteSpace(x)))
            {
                var parts = message.Split(new[] { '=' }, 2);
                var trigger = CreateTrigger(target, parts.Length == 2 ? parts[0].Trim() : "[Event Click]");
                trigger.Actions.Add(CreateAction(parts[parts.Length - 1]));
                yield return trigger;
            }
        }

        private static ActionMessage CreateAction(string text)
        {
            text = text.Trim().TrimStart('[').TrimEnd(']').Trim();
            if (text.StartsWith("Action "))
                text = text.Substring("Action ".Length).Trim();

            var open = text.IndexOf('(');
            if (open < 0)
                return new ActionMessage { MethodName = text, Parameters = new string[0] };

            var arguments = text.Substring(open + 1, text.LastIndexOf(')') - open - 1);
            return new ActionMessage
            {
                MethodName = text.Substring(0, open).Trim(),
                Parameters = arguments.Split(',').Select(x => x.Trim()).Where(x => x.Length > 0).ToArray()
            };
        }
    }

    /// <summary>
    /// Calls the named method, with as many parameters as the message gives, on the DataContext of
    /// the element or, if that has no such method, of the nearest parent whose DataContext has.
    /// $eventArgs, $executionContext, $source and $dataContext stand for what they name; other
    /// parameters are text converted to the parameter's type.
    /// </summary>
    internal class ActionMessage : TriggerAction<FrameworkElement>
    {
        public string MethodName { get; set; }

        public string[] Parameters { get; set; }

        protected override void Invoke(object parameter)
        {
            object target = null;
            MethodInfo method = null;
            for (DependencyObject element = AssociatedObject; element != null && method == null; element = Parent(element))
            {
                target = (element as FrameworkElement)?.DataContext;
                method = target?.GetType().GetMethods()
                    .FirstOrDefault(x => x.Name == MethodName && x.GetParameters().Length == Parameters.Length);
            }
            if (method == null)
            {
                LogManager.GetLog(typeof(ActionMessage)).Warn("No method {0} with {1} parameters on {2}", MethodName, Parameters.Length, AssociatedObject.DataContext);
                return;
            }

            var context = new ActionExecutionContext { EventArgs = parameter };
            var types = method.GetParameters();
            var values = new object[Parameters.Length];
            for (var i = 0; i < values.Length; i++)
            {
                switch (Parameters[i].ToLowerInvariant())
                {
                    case "$eventargs":
                        values[i] = parameter;
                        break;
                    case "$executioncontext":
                        values[i] = context;
                        break;
                    case "$source":
                        values[i] = AssociatedObject;
                        break;
                    case "$datacontext":
                        values[i] = AssociatedObject.DataContext;
                        break;
                    default:
                        values[i] = Convert.ChangeType(Parameters[i].Trim('\''), types[i].ParameterType);
                        break;
                }
            }

            method.Invoke(target, values);
        }

        private static DependencyObject Parent(DependencyObject element)
        {
            return element is Visual ? VisualTreeHelper.GetParent(element) ?? LogicalTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
        }
    }
}
