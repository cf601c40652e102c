// Stand-in for the Blend SDK's System.Windows.Interactivity and Microsoft.Expression.Interactivity.Core
// (behaviors, triggers and actions), which no registry here serves. It holds only the members that the
// installer's code and MainWindow.xaml use.
using System;
using System.Collections.Specialized;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media.Animation;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/interactivity", "System.Windows.Interactivity")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/interactions", "Microsoft.Expression.Interactivity.Core")]

namespace System.Windows.Interactivity
{
    public abstract class Behavior : InteractivityObject
    {
        public abstract void Attach(DependencyObject associatedObject);
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected T AssociatedObject { get; private set; }

        public override void Attach(DependencyObject associatedObject)
        {
            AssociatedObject = (T)associatedObject;
            OnAttached();
        }

        public void Detach()
        {
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }
    }

    /// <summary>
    /// Attaches each behavior added to it to the element that holds the collection.
    /// </summary>
    public class BehaviorCollection : FreezableCollection<Behavior>
    {
        /// <summary>
        /// Only added behaviors are attached here. A removed or replaced behavior is never
        /// detached, while the SDK's collection detaches it on removal.
        /// </summary>
        public BehaviorCollection(DependencyObject associatedObject)
        {
            ((INotifyCollectionChanged)this).CollectionChanged += (s, e) =>
            {
                foreach (Behavior behavior in e.NewItems ?? new Behavior[0])
                {
                    behavior.Attach(associatedObject);
                }
            };
        }
    }

    public enum CustomPropertyValueEditor
    {
        ElementBinding
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class CustomPropertyValueEditorAttribute : Attribute
    {
        public CustomPropertyValueEditorAttribute(CustomPropertyValueEditor customPropertyValueEditor)
        {
            CustomPropertyValueEditor = customPropertyValueEditor;
        }

        public CustomPropertyValueEditor CustomPropertyValueEditor { get; }
    }

    /// <summary>
    /// Behaviors, triggers and actions are freezables, so bindings on them see the data context and
    /// the names of the element that holds them.
    /// </summary>
    public abstract class InteractivityObject : Animatable
    {
        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }
    }

    public abstract class TriggerAction : InteractivityObject
    {
        public abstract void Invoke(DependencyObject associatedObject);
    }

    public class TriggerActionCollection : FreezableCollection<TriggerAction>
    {
    }

    [ContentProperty("Actions")]
    public abstract class TriggerBase : InteractivityObject
    {
        // A dependency property, so that the actions share the trigger's data context.
        private static readonly DependencyPropertyKey ActionsPropertyKey =
            DependencyProperty.RegisterReadOnly("Actions", typeof(TriggerActionCollection), typeof(TriggerBase), new PropertyMetadata());

        protected TriggerBase()
        {
            SetValue(ActionsPropertyKey, new TriggerActionCollection());
        }

        public TriggerActionCollection Actions => (TriggerActionCollection)GetValue(ActionsPropertyKey.DependencyProperty);

        protected DependencyObject AssociatedObject { get; private set; }

        public void Attach(DependencyObject associatedObject)
        {
            AssociatedObject = associatedObject;
            OnAttached();
        }

        protected virtual void OnAttached()
        {
        }

        protected void InvokeActions()
        {
            foreach (var action in Actions)
            {
                action.Invoke(AssociatedObject);
            }
        }
    }

    /// <summary>
    /// Attaches each trigger added to it to the element that holds the collection.
    /// </summary>
    public class TriggerCollection : FreezableCollection<TriggerBase>
    {
        /// <summary>
        /// Only added triggers are attached. Triggers in this stub have no Detach, so a removed
        /// trigger keeps its event handler, while the SDK detaches it.
        /// </summary>
        public TriggerCollection(DependencyObject associatedObject)
        {
            ((INotifyCollectionChanged)this).CollectionChanged += (s, e) =>
            {
                foreach (TriggerBase trigger in e.NewItems ?? new TriggerBase[0])
                {
                    trigger.Attach(associatedObject);
                }
            };
        }
    }

    public static class Interaction
    {
        // Registered under another name, so that XAML adds to the collection that GetTriggers creates.
        public static readonly DependencyProperty TriggersProperty =
            DependencyProperty.RegisterAttached("ShadowTriggers", typeof(TriggerCollection), typeof(Interaction));

        public static TriggerCollection GetTriggers(DependencyObject obj)
        {
            var triggers = (TriggerCollection)obj.GetValue(TriggersProperty);
            if (triggers == null)
            {
                triggers = new TriggerCollection(obj);
                obj.SetValue(TriggersProperty, triggers);
            }
            return triggers;
        }

        public static readonly DependencyProperty BehaviorsProperty =
            DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction));

        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            var behaviors = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection(obj);
                obj.SetValue(BehaviorsProperty, behaviors);
            }
            return behaviors;
        }
    }

    /// <summary>
    /// Runs its actions each time the named event of its element fires.
    /// </summary>
    public class EventTrigger : TriggerBase
    {
        /// <summary>
        /// This stub gives EventName no default, so an unset name makes GetEvent throw
        /// ArgumentNullException when the trigger attaches. The SDK defaults it to Loaded.
        /// </summary>
        public string EventName { get; set; }

        protected override void OnAttached()
        {
            var eventInfo = AssociatedObject.GetType().GetEvent(EventName);
            var method = typeof(EventTrigger).GetMethod(nameof(OnEvent), BindingFlags.Instance | BindingFlags.NonPublic);
            var handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, this, method);
            eventInfo.AddEventHandler(AssociatedObject, handler);
        }

        private void OnEvent(object sender, EventArgs e)
        {
            InvokeActions();
        }
    }
}

namespace Microsoft.Expression.Interactivity.Core
{
    using System.Windows.Interactivity;

    /// <summary>
    /// Runs its actions each time the bound value changes.
    /// </summary>
    public class PropertyChangedTrigger : TriggerBase
    {
        public static readonly DependencyProperty BindingProperty =
            DependencyProperty.Register("Binding", typeof(object), typeof(PropertyChangedTrigger),
                new PropertyMetadata(null, (s, e) => ((PropertyChangedTrigger)s).OnBindingChanged()));

        public object Binding
        {
            get { return GetValue(BindingProperty); }
            set { SetValue(BindingProperty, value); }
        }

        private void OnBindingChanged()
        {
            if (AssociatedObject != null)
            {
                InvokeActions();
            }
        }
    }

    /// <summary>
    /// Moves the nearest element that holds VisualStateGroups (for a window, its content) to StateName.
    /// </summary>
    public class GoToStateAction : TriggerAction
    {
        public static readonly DependencyProperty StateNameProperty =
            DependencyProperty.Register("StateName", typeof(string), typeof(GoToStateAction));

        public string StateName
        {
            get { return (string)GetValue(StateNameProperty); }
            set { SetValue(StateNameProperty, value); }
        }

        public override void Invoke(DependencyObject associatedObject)
        {
            // A trigger may fire before this binding has seen the same change.
            BindingOperations.GetBindingExpression(this, StateNameProperty)?.UpdateTarget();

            var element = associatedObject is Window window ? window.Content as FrameworkElement : associatedObject as FrameworkElement;
            while (element != null && VisualStateManager.GetVisualStateGroups(element).Count == 0)
            {
                element = element.Parent as FrameworkElement;
            }

            if (element != null && !string.IsNullOrEmpty(StateName))
            {
                // Transitions are always used here. The SDK's action has a UseTransitions
                // property, which defaults to true.
                VisualStateManager.GoToElementState(element, StateName, true);
            }
        }
    }

    /// <summary>
    /// Calls the public parameterless method MethodName on TargetObject.
    /// </summary>
    public class CallMethodAction : TriggerAction
    {
        public static readonly DependencyProperty TargetObjectProperty =
            DependencyProperty.Register("TargetObject", typeof(object), typeof(CallMethodAction));

        public object TargetObject
        {
            get { return GetValue(TargetObjectProperty); }
            set { SetValue(TargetObjectProperty, value); }
        }

        public string MethodName { get; set; }

        public override void Invoke(DependencyObject associatedObject)
        {
            // With no TargetObject, or no public parameterless method of that name, this stub does
            // nothing. The SDK falls back to the associated object, also accepts methods taking a
            // sender and event args, and throws when no suitable method is found.
            TargetObject?.GetType().GetMethod(MethodName, Type.EmptyTypes)?.Invoke(TargetObject, null);
        }
    }
}
