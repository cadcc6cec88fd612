/*
 * Extends Caliburn's action-message parser so trigger text can name a routed event, a dependency
 * property or a data event. The static constructor puts CreateTrigger into Parser.CreateTrigger
 * and keeps the previous delegate. CreateTrigger finds a category keyword in the text, strips it,
 * splits the rest with Parse and calls that category's factory. When a factory returns null or
 * throws (the exception is logged), the keyword is rewritten to "Event" and the previous delegate
 * builds an ordinary event trigger.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Interactivity;
using TriggerBase = System.Windows.Interactivity.TriggerBase;
using CSharp.Toolkit.Extensions;
using CSharp.Toolkit.Logging;
using Wpf.Toolkit.Behaviors;
using Wpf.Toolkit.Extensions;
using Wpf.Toolkit.Triggers;

namespace Caliburn.Micro.Toolkit.Conventions
{
    internal static class TriggerFactory
    {
        // ReSharper disable once UnusedMember.Local
        private static readonly Func<DependencyObject, string, TriggerBase> DefaultTriggerFactory;
        /// <summary>
        /// Maps the keyword searched for in trigger text to the factory for that trigger kind.
        /// </summary>
        private static readonly Dictionary<string, Func<string, string, string, string, TriggerBase>> TriggerFactoryTable;

        /// <summary>
        /// Calling this runs the static constructor, which installs the parser hook; an exception
        /// from any behavior initializer is swallowed so the others still run.
        /// </summary>
        public static void Initialize()
        {
            var actions = new List<Action>
                {
                    ElementClickedBehavior.Initialize,
                    VisualStateBehavior.Initialize,
                    SizeObserverBehavior.Initialize
                };

            actions.ForEach(action =>
            {
                try
                {
                    action.Invoke();
                }
                catch (Exception)
                {
                }
            });
        }

        static TriggerFactory()
        {
            TriggerFactoryTable = new Dictionary<string, Func<string, string, string, string, TriggerBase>>
                                      {
                                              { "RoutedEvent", CreateRoutedEventTrigger }, 
                                              { "DependencyPropertyEvent", CreateDependencyPropertyEventTrigger },
                                              { "DataEvent", CreateDataEventTrigger }
                                      };

            // Captured before it is replaced because every unhandled or failed trigger text is
            // passed on to it.
            DefaultTriggerFactory = Parser.CreateTrigger;
            Parser.CreateTrigger = CreateTrigger;
        }

        // ReSharper disable once UnusedMember.Local
        private static TriggerBase CreateTrigger(DependencyObject target, string triggerText)
        {
            if (!string.IsNullOrEmpty(triggerText))
            {
                // Takes the first key found anywhere in the text; with none, FirstOrDefault yields
                // a default pair whose null Key means no category.
                var table = TriggerFactoryTable.FirstOrDefault(x => triggerText.Contains(x.Key));

                var category = table.Key;
                if (string.IsNullOrEmpty(category) == false)
                {
                    try
                    {
                        // For example "[RoutedEvent Button.Click]" becomes "Button.Click".
                        var input = triggerText.Replace("[", string.Empty).Replace("]", string.Empty).Replace(category, string.Empty).Trim();

                        string name;
                        string typeName;
                        string ownerName;
                        // The out arguments are listed swapped against Parse's parameter names,
                        // and the factory call swaps them back, so each factory's ownerName holds
                        // Parse's ownerName and its typeName holds Parse's typeName.
                        Parse(input, out name, out typeName, out ownerName);

                        var factory = table.Value;
                        var trigger = factory(input, name, typeName, ownerName);
                        if (trigger != null)
                        {
                            return trigger;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteAlways(Log.MessageType.Exception, Module.Tag, "TriggerFactory.CreateTrigger    target= {0}    trigger= {1}    EXCEPTION    {2}", target.GetDebugName(), triggerText, ex);
                    }

                    // Reached after a null result or a logged exception; "[RoutedEvent Click]",
                    // for example, becomes "[Event Click]" for the previous parser.
                    triggerText = triggerText.Replace(category, "Event");
                }
            }


            return DefaultTriggerFactory.Invoke(target, triggerText);
        }

        /// <summary>
        /// ownerName is cleared when it equals the name or the type segment; the matchers then
        /// compare only the type's short name, whereas a non-empty ownerName must equal the full
        /// type name.
        /// </summary>
        private static void Parse(string input, out string name, out string ownerName, out string typeName)
        {
            name = input.LastOf('.');
            ownerName = input.RemoveLastOf("." + name);
            if (ownerName.Equals(name))
            {
                ownerName = string.Empty;
            }

            typeName = string.IsNullOrEmpty(ownerName) ? string.Empty : ownerName.LastOf('.');
            if (ownerName.Equals(typeName))
            {
                ownerName = string.Empty;
            }
        }

        private static TriggerBase CreateDataEventTrigger(string trigger, string name, string ownerName, string typeName)
        {
            // Only the name is used; the owner and type parts are ignored.
            return new DataEventTrigger {EventName = name};
        }

        private static TriggerBase CreateRoutedEventTrigger(string trigger, string name, string ownerName, string typeName)
        {
            // Takes the first event registered with EventManager that matches; null sends the text
            // to the fallback.
            var routedEvent = EventManager.GetRoutedEvents()
                                          .FirstOrDefault(e => IsRoutedEventMatched(e, name, ownerName, typeName));

            if (routedEvent == null) return null;

            return new RoutedEventTrigger {Event = routedEvent};
        }

        private static bool IsRoutedEventMatched(RoutedEvent @event, string name, string ownerName, string typeName)
        {
            // Comparison is exact and case-sensitive. With no owner, an empty type name accepts
            // any owner type, so the first registered event of that name wins.
            if (@event.Name.Equals(name) == false) return false;

            if (string.IsNullOrEmpty(ownerName)) return string.IsNullOrEmpty(typeName) || typeName.Equals(@event.OwnerType.Name);

            return ownerName.Equals(@event.OwnerType.FullName);
        }

        private static TriggerBase CreateDependencyPropertyEventTrigger(string property, string name, string ownerName, string typeName)
        {
            // Scans every type of every loaded assembly lazily, stopping at the first matching
            // type for which FromName resolves the property; an empty type name matches no type,
            // giving null. Exceptions from GetTypes reach CreateTrigger's catch.
            var dpdp = EnumerateAllTypes()
                       .Where(t => IsTypeMatched(t, typeName, ownerName))
                       .Select(t => GetProperty(name, t))
                       .FirstOrDefault(p => p != null);
            if (dpdp == null) return null;

            return new DependencyPropertyEventTrigger {Property = dpdp.DependencyProperty};
        }

        private static bool IsTypeMatched(Type type, string name, string fullName)
        {
            if (type.Name.Equals(name) == false) return false;

            return string.IsNullOrEmpty(fullName) || fullName.Equals(type.FullName);
        }

        private static IEnumerable<Type> EnumerateAllTypes()
        {
            var domain = AppDomain.CurrentDomain;

            return domain.GetAssemblies()
                         .SelectMany(assembly => assembly.GetTypes());
        }

        private static DependencyPropertyDescriptor GetProperty(string name, Type type)
        {
            return DependencyPropertyDescriptor.FromName(name, type, typeof (DependencyObject));
        }
    }
}
