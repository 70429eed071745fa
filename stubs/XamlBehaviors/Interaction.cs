// Stand-in for Microsoft.Xaml.Behaviors (package Microsoft.Xaml.Behaviors.Wpf, not served here): only
// Interaction.Triggers, EventTrigger and Media.PlaySoundAction, as this project's XAML and Preloader use them.
using System;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/xaml/behaviors", "Microsoft.Xaml.Behaviors")]

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>Holds the triggers attached to an element (XAML: i:Interaction.Triggers).</summary>
    public static class Interaction
    {
        private static readonly DependencyProperty ShadowTriggersProperty = DependencyProperty.RegisterAttached(
            "ShadowTriggers", typeof(TriggerCollection), typeof(Interaction), new PropertyMetadata(null));

        public static TriggerCollection GetTriggers(DependencyObject obj)
        {
            var triggers = (TriggerCollection)obj.GetValue(ShadowTriggersProperty);
            if (triggers == null)
            {
                triggers = new TriggerCollection(obj);
                obj.SetValue(ShadowTriggersProperty, triggers);
            }
            return triggers;
        }
    }

    /// <summary>The triggers of one element; a trigger added here starts listening on that element.</summary>
    public sealed class TriggerCollection : Collection<EventTrigger>
    {
        private readonly DependencyObject _owner;

        internal TriggerCollection(DependencyObject owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, EventTrigger item)
        {
            base.InsertItem(index, item);
            item.Attach(_owner);
        }
    }

    /// <summary>Runs its actions each time the source element raises the event named EventName.</summary>
    [ContentProperty("Actions")]
    public class EventTrigger
    {
        private static readonly MethodInfo OnEventMethod =
            typeof(EventTrigger).GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Instance);

        public string EventName { get; set; }

        public Collection<TriggerAction> Actions { get; } = new Collection<TriggerAction>();

        internal void Attach(DependencyObject source)
        {
            var info = source.GetType().GetEvent(EventName);
            info.AddEventHandler(source, Delegate.CreateDelegate(info.EventHandlerType, this, OnEventMethod));
        }

        private void OnEvent(object sender, EventArgs e)
        {
            foreach (var action in Actions)
            {
                action.Invoke(e);
            }
        }
    }

    /// <summary>An action that a trigger runs, given the event's arguments.</summary>
    public abstract class TriggerAction
    {
        protected internal abstract void Invoke(object parameter);
    }
}
